/*
 * Backs the disk space dialog with commands for three ways out: start the download anyway, launch
 * the Windows disk cleanup tool, or open the download settings. Each command closes the owning
 * dialog it was built with. The cleanup link is hidden when cleanmgr.exe is not found in the
 * system directory.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JaldeMex.SoftwareUpdate.ViewModels.TabUpdates;

namespace JaldeMex.SoftwareUpdate.Dialog
{
    public class DiskSpaceDialogViewModel
    {

        public DiskSpaceDialogViewModel(DiskSpaceDialog owner)
        {
            Owner = owner;
        }

        public DiskSpaceDialog Owner { get; private set; }

        /// <summary>
        /// Check if the hyperlink should be displayed (not displayed for Windows XP)
        /// </summary>
        public Visibility CleanUpToolComandLinkVisibility
        {
            // Checked on every read; an exception from the existence check is logged and counts as
            // the file missing, so the link collapses.
            get
            {
                Visibility visibility = Visibility.Visible;
                bool cleanMngrExeCanBeUsed = false;
                try
                {
                    cleanMngrExeCanBeUsed = System.IO.File.Exists(System.IO.Path.Combine(Environment.SystemDirectory + "\\cleanmgr.exe"));
                }
                catch (Exception ex)
                {
                    Global.Log.Error("exception in DisplayWarningDiskSpaceRuleViolated", ex);
                }
                if (!cleanMngrExeCanBeUsed)
                {
                    visibility = Visibility.Collapsed;
                }
                return visibility;
            }
        }

        public ICommand CaptionLinkToStartDownloadAnyway
        {
            get { return new RelayCommand(OnStartDownloadAnyway); }
        }

        /// <summary>
        /// DialogResult true is what ShowDialog returns to whoever opened the dialog, and the
        /// download-anyway flag is raised before queueing so the queued download starts with it
        /// already set.
        /// </summary>
        private void OnStartDownloadAnyway()
        {
            if (Owner != null)
            {
                Owner.DialogResult = true;
                TabUpdatesViewModel.Instance.StartDownloadAnyway = true;
                TabUpdatesViewModel.Instance.AddUpdatesToQueueAndStartDownload();
                //close dialog
                Owner.Close();
            }
        }
        public ICommand CaptionLinkToStartDiskCealnupTool
        {
            get { return new RelayCommand(OnStartDiskCealnupTool); }
        }

        private void OnStartDiskCealnupTool()
        {
            if (Owner != null)
            {
                //close dialog
                Owner.Close();
            }
            // Runs even without an owner; a failed start is only logged, after the dialog has
            // already been closed.
            try
            {
                System.Diagnostics.Process.Start(System.IO.Path.Combine(Environment.SystemDirectory + "\\cleanmgr.exe"));
            }
            catch (Exception ex)
            {
                Global.Log.Error("exception in DisplayWarningDiskSpaceRuleViolated", ex);
            }
        }

        public ICommand CaptionLinkToSwitchToDownloadSettings
        {
            get { return new RelayCommand(OnSwitchToDownloadSettings); }
        }

        private void OnSwitchToDownloadSettings()
        {
            if (Owner != null)
            {
                //close dialog
                Owner.Close();
            }
            // Called whether or not an owner exists, after the dialog is closed.
            MainWindow.Instance.ShowDownloadSettings();
        }

    }
}
