using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JaldeMex.SesuBrick;
using JaldeMex.SoftwareUpdate.Popups;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Shows the popups at the bottom right of the screen while the main window is closed: updates
    /// available, check for updates failed, implicit download failed, disk space rule violated.
    /// At most one popup is open; a new one replaces it. Their buttons act through
    /// <see cref="PopupViewModel"/>.
    /// </summary>
    public class PopupManager
    {
        /// <summary>
        /// Every kind of update the user is informed on.
        /// </summary>
        public const InformOnUpdateKind AllKinds = InformOnUpdateKind.InformOnNewCritical | InformOnUpdateKind.InformOnAvailableCritical | InformOnUpdateKind.InformOnNewNormal;

        private const double PopupWidth = 360;

        private static PopupManager _instance;

        private readonly ReadOnlyCollection<ISesuUpdate> _noUpdates = new List<ISesuUpdate>().AsReadOnly();
        private Window _popupWindow;

        private PopupManager()
        {
            NewCriticalUpdates = _noUpdates;
            AvailableCriticalUpdates = _noUpdates;
            NewNormalUpdates = _noUpdates;
        }

        public static PopupManager Instance
        {
            get { return _instance ?? (_instance = new PopupManager()); }
        }

        /// <summary>
        /// Critical updates the user has not seen yet.
        /// </summary>
        public ReadOnlyCollection<ISesuUpdate> NewCriticalUpdates { get; private set; }

        /// <summary>
        /// Critical updates the user was already told about and that are still available.
        /// </summary>
        public ReadOnlyCollection<ISesuUpdate> AvailableCriticalUpdates { get; private set; }

        /// <summary>
        /// Normal updates the user has not seen yet.
        /// </summary>
        public ReadOnlyCollection<ISesuUpdate> NewNormalUpdates { get; private set; }

        /// <summary>
        /// The updates of the last popup, which the updates tab selects when the user opens it from
        /// there; null before any popup.
        /// </summary>
        public ReadOnlyCollection<ISesuUpdate> UpdatesToBeShownInPopup { get; private set; }

        /// <summary>
        /// Sorts the available updates into new critical, available critical and new normal ones
        /// and takes those of the given kinds as the updates to be shown.
        /// </summary>
        /// <param name="kind">the kinds to inform on</param>
        /// <param name="onlyDownloaded">true to take only updates that are fully downloaded</param>
        /// <returns>true when there is an update to be shown</returns>
        public bool CollectUpdatesToBeShown(InformOnUpdateKind kind, bool onlyDownloaded)
        {
            var updates = UpdateManager.AvailableUpdates.Where(x => !onlyDownloaded || UpdateManagerPersistent.IsFullyDownloaded(x)).ToList();
            NewCriticalUpdates = updates.Where(x => x.Severity == SeverityType.Critical && UpdateManagerPersistent.IsNew(x)).ToList().AsReadOnly();
            AvailableCriticalUpdates = updates.Where(x => x.Severity == SeverityType.Critical && !UpdateManagerPersistent.IsNew(x)).ToList().AsReadOnly();
            NewNormalUpdates = updates.Where(x => x.Severity != SeverityType.Critical && UpdateManagerPersistent.IsNew(x)).ToList().AsReadOnly();

            var toBeShown = new List<ISesuUpdate>();
            if ((kind & InformOnUpdateKind.InformOnNewCritical) == InformOnUpdateKind.InformOnNewCritical)
            {
                toBeShown.AddRange(NewCriticalUpdates);
            }
            if ((kind & InformOnUpdateKind.InformOnAvailableCritical) == InformOnUpdateKind.InformOnAvailableCritical)
            {
                toBeShown.AddRange(AvailableCriticalUpdates);
            }
            if ((kind & InformOnUpdateKind.InformOnNewNormal) == InformOnUpdateKind.InformOnNewNormal)
            {
                toBeShown.AddRange(NewNormalUpdates);
            }
            UpdatesToBeShownInPopup = toBeShown.AsReadOnly();
            return toBeShown.Count > 0;
        }

        /// <summary>
        /// Refreshes the tray icon and shows the updates of the given kinds, if there are any.
        /// </summary>
        /// <param name="kind">the kinds to inform on</param>
        /// <param name="onlyDownloaded">true to inform only on updates that are fully downloaded (the
        /// automatic download is on)</param>
        public void InformOnUpdates(InformOnUpdateKind kind, bool onlyDownloaded)
        {
            Global.Log.Info("PopupManager.InformOnUpdates: kind=" + kind + ", onlyDownloaded=" + onlyDownloaded);
            SystrayManager.RefreshTrayIcon();

            if (!CollectUpdatesToBeShown(kind, onlyDownloaded))
            {
                return;
            }

            var popup = new PopupUpdatesAvailable { DataContext = PopupViewModel.Instance };
            if (popup.UpdateContent(kind))
            {
                ShowPopup(popup);
            }
        }

        /// <summary>
        /// Tells that the automatic check for updates failed repeatedly since the last successful
        /// check.
        /// </summary>
        public void ShowCheckForUpdatesFailed()
        {
            Global.Log.Info("PopupManager.ShowCheckForUpdatesFailed");
            SystrayManager.RefreshTrayIcon();
            ShowMessage(
                Properties.Resources.PopupManager_AutomaticCheckFailedSince + " " + UpdateManager.LastSuccessfulCheckForUpdatesEndTime.ToString("d", CultureInfo.CurrentCulture),
                Properties.Resources.PopupManager_CheckInternetConnection,
                CreateButton(Properties.Resources.PopupManager_LookForSolution, PopupViewModel.Instance.LookForSolution),
                CreateButton(Properties.Resources.PopupManager_CheckAgainForUpdates, PopupViewModel.Instance.CheckAgainForUpdates));
        }

        /// <summary>
        /// Tells that the automatic download of an update failed repeatedly.
        /// </summary>
        public void ShowImplicitDownloadError(ISesuUpdate update)
        {
            Global.Log.Info("PopupManager.ShowImplicitDownloadError: " + update.Title);
            ShowMessage(
                Properties.Resources.PopupManager_ImplicitDownloadFailedRepeatedly,
                update.ProductName + ": " + update.Title,
                CreateButton(Properties.Resources.PopupManager_LookForSolution, PopupViewModel.Instance.LookForSolution));
        }

        /// <summary>
        /// Tells that an automatic download was not started because of the minimum free disk space.
        /// </summary>
        public void ShowDiskSpaceViolated()
        {
            Global.Log.Info("PopupManager.ShowDiskSpaceViolated");
            ShowMessage(
                Properties.Resources.PopupManager_DiskSpaceViolatedWarningTitle1,
                Properties.Resources.PopupManager_DiskSpaceViolatedWarningTitle2,
                CreateButton(Properties.Resources.CaptionLink_ChangeDiskSpaceLimit, PopupViewModel.Instance.ShowDownloadSettings));
        }

        /// <summary>
        /// Closes the open popup, if any.
        /// </summary>
        public void ClosePopup()
        {
            if (_popupWindow != null)
            {
                _popupWindow.Close();
                _popupWindow = null;
            }
        }

        private static Button CreateButton(string caption, ICommand command)
        {
            return new Button { Content = caption, Command = command, Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2) };
        }

        private void ShowMessage(string title, string text, params Button[] buttons)
        {
            var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (Button button in buttons)
            {
                buttonPanel.Children.Add(button);
            }

            var content = new StackPanel { Margin = new Thickness(8) };
            content.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            content.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 4) });
            content.Children.Add(buttonPanel);
            ShowPopup(content);
        }

        /// <summary>
        /// Shows the content in a small window at the bottom right of the work area, above the
        /// other windows and without taking the focus.
        /// </summary>
        private void ShowPopup(UIElement content)
        {
            ClosePopup();
            var popupWindow = new Window
            {
                Title = Properties.Resources.General_SesuProductName,
                Content = content,
                Width = PopupWidth,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.ToolWindow,
                WindowStartupLocation = WindowStartupLocation.Manual,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true
            };
            popupWindow.Loaded += (sender, e) =>
            {
                popupWindow.Left = SystemParameters.WorkArea.Right - popupWindow.ActualWidth;
                popupWindow.Top = SystemParameters.WorkArea.Bottom - popupWindow.ActualHeight;
            };
            popupWindow.Closed += (sender, e) =>
            {
                if (_popupWindow == popupWindow)
                {
                    _popupWindow = null;
                }
            };
            _popupWindow = popupWindow;
            popupWindow.Show();
        }
    }
}
