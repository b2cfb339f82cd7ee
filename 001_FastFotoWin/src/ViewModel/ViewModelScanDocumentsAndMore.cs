/*
 * Drives a dialog of other scanning programs. The two launch buttons start an installed program
 * through InstallationUtility, or otherwise open the software-updater window, and the third button
 * passes the receipt organizer's address to Process.Start. The installed flags are read from
 * InstallationUtility on every get. When it raises onInstallationsUpdated, both flags are
 * re-announced so the bindings read them again. The constructor subscribes to that static event,
 * so ReleaseResources must be called to let go of this instance.
 */
using System.Diagnostics;
using System.Windows;
using FastFotoCore.Config;
using FastFotoCore.Localization;
using FastFotoCore.PushButtonCore;
using FastFotoCore.Ui;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// The other scanning programs: launches one that is installed, or offers the software
    /// updater that installs it.
    /// </summary>
    public class ViewModelScanDocumentsAndMore : ViewModelBase
    {
        public ViewModelScanDocumentsAndMore()
        {
            buttonDocumentCapturePro = new RelayCommand(() => Launch(PushButtonProgram.MivolixDocumentCapturePro));
            buttonScan = new RelayCommand(() => Launch(PushButtonProgram.MivolixScan));
            buttonReceiptOrganizer = new RelayCommand(() => Process.Start(ConfigConstant.urlReceiptOrganizer));
            // A static event holds a reference to this instance until ReleaseResources removes the
            // handler.
            InstallationUtility.onInstallationsUpdated += OnInstallationsUpdated;
        }

        public RelayCommand buttonDocumentCapturePro { get; }
        public RelayCommand buttonScan { get; }
        public RelayCommand buttonReceiptOrganizer { get; }

        /// <summary>
        /// These flags are computed on every read and have no stored state; OnInstallationsUpdated
        /// is what tells the view to read them again.
        /// </summary>
        public bool isDocumentCaptureProInstalled => InstallationUtility.IsProgramInstalled(PushButtonProgram.MivolixDocumentCapturePro);
        public bool isScanInstalled => InstallationUtility.IsProgramInstalled(PushButtonProgram.MivolixScan);

        public string labelDocumentScanning => LocalizationManager.GetLocalizedString("document_scanning");
        public string labelWithDocumentCapturePro => LocalizationManager.GetLocalizedString("with_document_capture_pro_win");
        public string labelAdvancedScanning => LocalizationManager.GetLocalizedString("advanced_scanning");
        public string labelWithScan => LocalizationManager.GetLocalizedString("with_mivolix_scan");
        public string labelReceiptScanning => LocalizationManager.GetLocalizedString("receipt_scanning");
        public string labelWithReceiptOrganizer => LocalizationManager.GetLocalizedString("with_receipt_organizer");
        public string labelTitle => LocalizationManager.GetLocalizedString("button_scan_and_more");

        public void ReleaseResources()
        {
            InstallationUtility.onInstallationsUpdated -= OnInstallationsUpdated;
        }

        private void Launch(PushButtonProgram program)
        {
            // A program installed through the updater since the last check is found here.
            InstallationUtility.CheckProgramsInstallation();
            // Installed programs are started directly; otherwise the updater window is shown, and
            // its Download button opens the updater's address.
            if (InstallationUtility.IsProgramInstalled(program))
                InstallationUtility.LaunchProgram(program);
            else
                UiManager.instance.ShowWindow(UiWindowName.windowDownloadSoftwareUpdater);
        }

        /// <summary>
        /// Only the two installed flags depend on installation state, so only they are
        /// re-announced.
        /// </summary>
        private void OnInstallationsUpdated()
        {
            OnPropertyChanged(nameof(isDocumentCaptureProInstalled));
            OnPropertyChanged(nameof(isScanInstalled));
        }
    }
}
