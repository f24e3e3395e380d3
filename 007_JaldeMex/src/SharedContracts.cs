using System.Collections.ObjectModel;

internal interface IPackageSource
{
    IPackage GetPackage();
}

internal interface IPackage
{
    bool IsInstalled();

    object GetVersionInfo();

    void Apply();
}

internal interface IRefreshable
{
    void Refresh();
}

/// <summary>
/// Failed is -1, so a value below zero means failure.
/// </summary>
public enum OperationResult
{
    Failed = -1,
    Succeeded = 0,
    NewServerCreated = 1
}

public interface ISettingsCollection
{
    ObservableCollection<ISettingsItem> Settings { get; set; }

    void Reload();
}

public interface ISettingsItem
{
    string ReadSettingsName();

    void WriteSettingsName(string name);

    /// <summary>
    /// The dynamic members let each item expose its own value type, such as string or the item
    /// itself.
    /// </summary>
    dynamic RegistryValue2 { get; set; }

    dynamic DefaultValueStore2 { get; set; }

    dynamic FileValue2 { get; set; }
}

/// <summary>
/// Numeric values run from 0 to 2 and must stay fixed if stored.
/// </summary>
public enum ProductRemovalChoice
{
    Keep = 0,
    Confirm = 1,
    Delete = 2
}
