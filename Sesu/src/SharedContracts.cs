using System.Collections.ObjectModel;

// The contracts of another version that nothing uses stay out of the build (README); only
// ISettingsItem is compiled.
#if OTHER_VERSION_CONTRACTS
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
#endif

public interface ISettingsItem
{
    string ReadSettingsName();

    void WriteSettingsName(string name);

    /// <summary>
    /// The dynamic members let each item expose its own value type, such as string or the item
    /// itself.
    /// </summary>
    dynamic SettingsValue { get; set; }

    dynamic DefaultValue { get; set; }

    dynamic SettingsValueInFile { get; set; }
}

#if OTHER_VERSION_CONTRACTS
/// <summary>
/// Numeric values run from 0 to 2 and must stay fixed if stored.
/// </summary>
public enum ProductRemovalChoice
{
    Keep = 0,
    Confirm = 1,
    Delete = 2
}
#endif
