/*
 * Drives a tray icon that is hidden at first. The static constructor builds two context menus,
 * with downloadMenu sharing updatesMenu, and loads four icons, logging any load failure. Once
 * subscribed to the download queue's events, the icon switches to the downloading image when the
 * queue changes and hides when the worker finishes, if that image is still shown. RefreshTrayIcon
 * picks the icon by priority and stores in the registry whether one is shown;
 * RestoreIcon reads that back. Clicks go to the main window given to SetMainWindow.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using JaldeMex.SoftwareUpdate;
using JaldeMex.SoftwareUpdate.SystrayManagement;

public static class SystrayManager
{
    static SystrayManager()
    {
        trayIcon.IconVisibility = NotifyIconVisibility.AlwaysHidden;
        trayIcon.MouseLeftButtonUp += new MouseButtonEventHandler(OnTrayIconClick);
        updatesMenu = new System.Windows.Controls.ContextMenu();
        System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem
        {
            Header = JaldeMex.SoftwareUpdate.Properties.Resources.Systray_About
        };
        item.Click += new System.Windows.RoutedEventHandler(OnAboutClick);
        updatesMenu.Items.Add(item);
        item = new System.Windows.Controls.MenuItem
        {
            Header = JaldeMex.SoftwareUpdate.Properties.Resources.Systray_ShowDetails
        };
        item.FontWeight = FontWeights.Bold;
        item.Click += new System.Windows.RoutedEventHandler(OnShowUpdatesClick);
        updatesMenu.Items.Add(item);
        // Same instance as updatesMenu, so a change to one shows in both.
        downloadMenu = updatesMenu;
        checkFailedMenu = new System.Windows.Controls.ContextMenu();
        item = new System.Windows.Controls.MenuItem
        {
            Header = JaldeMex.SoftwareUpdate.Properties.Resources.Systray_About
        };
        item.Click += new System.Windows.RoutedEventHandler(OnAboutClick);
        checkFailedMenu.Items.Add(item);
        item = new System.Windows.Controls.MenuItem
        {
            Header = JaldeMex.SoftwareUpdate.Properties.Resources.PopupManager_CheckAgainForUpdates
        };
        item.FontWeight = FontWeights.Bold;
        item.Click += new System.Windows.RoutedEventHandler(OnCheckAgainClick);
        checkFailedMenu.Items.Add(item);

        // A failure is logged and construction continues, leaving the icon that failed and those
        // after it null.
        try
        {
            updatesAvailableIcon = BitmapFrame.Create(new Uri(StringLookup.qh(1046457982), UriKind.RelativeOrAbsolute));
            criticalUpdatesIcon = BitmapFrame.Create(new Uri(StringLookup.qh(1046457937), UriKind.RelativeOrAbsolute));
            checkFailedIcon = BitmapFrame.Create(new Uri(StringLookup.qh(1046457881), UriKind.RelativeOrAbsolute));
            downloadingIcon = BitmapFrame.Create(new Uri(StringLookup.qh(1046458076), UriKind.RelativeOrAbsolute));
        }
        catch (IOException ioException)
        {
            Global.Log.Error(StringLookup.qh(1046458017), ioException);
        }
        catch (Exception exception)
        {
            Global.Log.Error(StringLookup.qh(1046458227), exception);
        }
    }

    public static ISesuMainWindow GetMainWindow()
    {
        return mainWindow;
    }

    public static void SetMainWindow(ISesuMainWindow window)
    {
        mainWindow = window;
    }

    /// <summary>
    /// The window that the icon's clicks and menu items open.
    /// </summary>
    public static ISesuMainWindow MainWindow
    {
        get { return GetMainWindow(); }
        set { SetMainWindow(value); }
    }

    /// <summary>
    /// Without a WPF Application nothing is subscribed. Each call adds the handlers again.
    /// </summary>
    internal static void InitializeEvents()
    {
        if (Application.Current != null)
        {
            DownloadManager.DownloadWorkerStarted += OnQueueChanged;
            DownloadManager.DownloadWorkerCompleted += OnStateChanged;
        }
    }

    /// <summary>
    /// Acts only while the main window is closed. The text is cut to at most 127 characters; a 140-character text
    /// keeps its first 127.
    /// </summary>
    private static void OnQueueChanged(object sender, EventArgs e)
    {
        if (JaldeMex.SoftwareUpdate.MainWindow.IsMainWindowClosed)
        {
            trayIcon.Icon = downloadingIcon;
            string text = JaldeMex.SoftwareUpdate.Properties.Resources.General_SesuProductName + StringLookup.qh(1046458183) + JaldeMex.SoftwareUpdate.Properties.Resources.Systray_DownloadsStartedInTheBackground;
            if (text.Length > 127)
            {
                text = text.Substring(0, 127);
            }

            trayIcon.Text = text;
            trayIcon.ContextMenu = downloadMenu;
            trayIcon.IconVisibility = NotifyIconVisibility.Visible;
        }
    }

    private static void OnStateChanged(object sender, EventArgs e)
    {
        // Compares references. If RefreshTrayIcon has since set another icon, the icon stays
        // visible.
        if (trayIcon.Icon == downloadingIcon)
        {
            trayIcon.IconVisibility = NotifyIconVisibility.AlwaysHidden;
        }
    }

    /// <summary>
    /// Both menu actions reuse the icon click. The choice between checking again and showing the
    /// window depends on LastCheckForUpdatesResult, not on which item was clicked.
    /// </summary>
    private static void OnShowUpdatesClick(object sender, System.Windows.RoutedEventArgs e)
    {
        OnTrayIconClick(sender, null);
    }

    private static void OnCheckAgainClick(object sender, System.Windows.RoutedEventArgs e)
    {
        OnTrayIconClick(sender, null);
    }

    private static void OnAboutClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (GetMainWindow() != null)
        {
            GetMainWindow().ShowAbout();
        }
    }

    /// <summary>
    /// Does nothing until a main window is set. The open popup is closed on both branches.
    /// </summary>
    private static void OnTrayIconClick(object sender, MouseButtonEventArgs e)
    {
        if (GetMainWindow() != null)
        {
            if (UpdateManager.LastCheckForUpdatesResult != CheckForUpdatesResult.Success)
            {
                GetMainWindow().CheckAgainForUpdates();
            }
            else
            {
                PopupManager.Instance.CollectUpdatesToBeShown(PopupManager.AllKinds, false);
                GetMainWindow().ShowWindow(true);
            }

            PopupManager.Instance.ClosePopup();
        }
    }

    /// <summary>
    /// Priority is critical updates, then available updates, then a failed check. If none applies,
    /// the icon and its visibility are left as they are, but the registry records false.
    /// </summary>
    public static void RefreshTrayIcon()
    {
        BitmapFrame icon = null;
        if (UpdateManager.HasCriticalUpdates)
        {
            icon = criticalUpdatesIcon;
            trayIcon.Text = JaldeMex.SoftwareUpdate.Properties.Resources.General_SesuProductName + StringLookup.qh(1046458183) + JaldeMex.SoftwareUpdate.Properties.Resources.Systray_CriticalUpdatesAvailable;
            trayIcon.ContextMenu = updatesMenu;
        }
        else if (UpdateManager.AvailableUpdates.Count > 0)
        {
            icon = updatesAvailableIcon;
            trayIcon.Text = JaldeMex.SoftwareUpdate.Properties.Resources.General_SesuProductName + StringLookup.qh(1046458183) + JaldeMex.SoftwareUpdate.Properties.Resources.Systray_UpdatesAvailable;
            trayIcon.ContextMenu = updatesMenu;
        }
        else if (UpdateManager.LastCheckForUpdatesResult != CheckForUpdatesResult.Success)
        {
            icon = checkFailedIcon;
            trayIcon.Text = JaldeMex.SoftwareUpdate.Properties.Resources.General_SesuProductName + StringLookup.qh(1046458175);
            trayIcon.ContextMenu = checkFailedMenu;
        }

        if (icon != null)
        {
            trayIcon.Icon = icon;
            trayIcon.IconVisibility = NotifyIconVisibility.Visible;
        }

        // The same key is read back by RestoreIcon.
        RegistryUtilities.WriteSettingToRegistry(StringLookup.qh(1046458140), icon != null);
    }

    public static void HideIcon()
    {
        trayIcon.IconVisibility = NotifyIconVisibility.AlwaysHidden;
        RegistryUtilities.WriteSettingToRegistry(StringLookup.qh(1046458140), false);
    }

    public static void RestoreIcon()
    {
        bool wasVisible = RegistryUtilities.ReadSettingFromRegistry(StringLookup.qh(1046458140), false);
        Global.Log.Info(StringLookup.qh(1046458112) + wasVisible);
        // Rebuilds the icon from the current update state rather than restoring a specific image.
        if (wasVisible)
        {
            RefreshTrayIcon();
        }
        else
        {
            trayIcon.IconVisibility = NotifyIconVisibility.AlwaysHidden;
        }
    }

    /// <summary>
    /// Null until SetMainWindow is called; every handler checks for this.
    /// </summary>
    private static ISesuMainWindow mainWindow;
    private static readonly NotifyIcon trayIcon = new JaldeMex.SoftwareUpdate.SystrayManagement.NotifyIcon();
    private static readonly System.Windows.Media.Imaging.BitmapFrame updatesAvailableIcon;
    private static readonly System.Windows.Media.Imaging.BitmapFrame criticalUpdatesIcon;
    private static readonly System.Windows.Media.Imaging.BitmapFrame checkFailedIcon;
    private static readonly System.Windows.Media.Imaging.BitmapFrame downloadingIcon;
    private static readonly System.Windows.Controls.ContextMenu updatesMenu;
    private static readonly System.Windows.Controls.ContextMenu checkFailedMenu;
    private static readonly System.Windows.Controls.ContextMenu downloadMenu;
}

public sealed class ProxyEnabledEntry : JaldeMex.SoftwareUpdate.ViewModels.TabSettings.RegistrySetting
{
    public ProxyEnabledEntry() : base(AppKeys.ProxyEnabledKey, StringLookup.qh(1046456933))
    {
    }

    /// <summary>
    /// Maps the two stored strings to true and false. The constructor passes the string that maps
    /// to false. Any other stored value triggers ResetSetting and a re-read; that recursion relies
    /// on ResetSetting leaving one of the two recognized strings.
    /// </summary>
    public bool IsProxyEnabled
    {
        get
        {
            string value = SettingsValue;
            if (value == StringLookup.qh(1046456921))
            {
                return true;
            }

            if (value == StringLookup.qh(1046456933))
            {
                return false;
            }

            ResetSetting();
            return IsProxyEnabled;
        }
        set
        {
            SettingsValue = value ? StringLookup.qh(1046456921) : StringLookup.qh(1046456933);
        }
    }
}
