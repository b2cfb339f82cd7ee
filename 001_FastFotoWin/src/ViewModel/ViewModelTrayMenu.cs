/*
 * Backs the tray menu where the user picks which program the scanner's push button launches. Three
 * boolean properties each compare the single stored ConfigManager.bindedPushButtonProgram against
 * one program, so they act like radio buttons. Setting one to true replaces the stored program,
 * and setting false changes nothing. The setters raise no change notifications, so the owner calls
 * UpdateProperties to refresh every binding. That includes installed-program visibility, which is
 * checked again on each read.
 */
using FastFotoCore;
using FastFotoCore.Config;
using FastFotoCore.Localization;
using FastFotoCore.PushButtonCore;
using System.Windows;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel
{
    public class ViewModelTrayMenu : ViewModelBase
    {
        public bool isFastFotoBinded
        {
            get
            {
                return ConfigManager.bindedPushButtonProgram == PushButtonProgram.MivolixFastFoto;
            }

            set
            {
                // Only true is stored; the false sent when another option takes over is ignored,
                // so the binding never drops to none from here.
                if (value)
                    ConfigManager.bindedPushButtonProgram = PushButtonProgram.MivolixFastFoto;

            }
        }

        public bool isDocumentCaptureProBinded
        {
            get
            {
                return ConfigManager.bindedPushButtonProgram == PushButtonProgram.MivolixDocumentCapturePro;
            }

            set
            {
                if (value)
                    ConfigManager.bindedPushButtonProgram = PushButtonProgram.MivolixDocumentCapturePro;

            }
        }


        public bool isScanBinded
        {
            get
            {
                return ConfigManager.bindedPushButtonProgram == PushButtonProgram.MivolixScan;
            }

            set
            {
                if (value)
                    ConfigManager.bindedPushButtonProgram = PushButtonProgram.MivolixScan;

            }
        }

        /// <summary>
        /// Returns a Visibility despite the name; a program that is not installed has its option
        /// collapsed from the menu.
        /// </summary>
        public Visibility isDocumentCaptureProInstalled
        {
           get { return GetVisibility(InstallationUtility.IsProgramInstalled(PushButtonProgram.MivolixDocumentCapturePro)); }
        }

        public Visibility isScanInstalled
        {
            get { return GetVisibility(InstallationUtility.IsProgramInstalled(PushButtonProgram.MivolixScan)); }
        }

        /// <summary>
        /// Refreshes all bindings at once, because neither the setters nor the install checks
        /// notify on their own.
        /// </summary>
        public void UpdateProperties()
        {
            PropertyChangedAll(this);
        }
        /// <summary>
        /// Collapsed rather than Hidden, so an absent program's row takes no space.
        /// </summary>
        private static Visibility GetVisibility(bool isVisible)
        {
            if (!isVisible)
                return Visibility.Collapsed;

            return Visibility.Visible;

        }

        public string trayMenuTitle { get { return LocalizationManager.GetLocalizedString("tray_menu_title"); } }
        public string labelLaunchIf { get { return LocalizationManager.GetLocalizedString("launch_if"); } }
        public string labelDocumentScanning { get { return LocalizationManager.GetLocalizedString("document_scanning"); } }
        public string labelWithDocumentCapturePro { get { return LocalizationManager.GetLocalizedString("with_document_capture_pro_win"); } }
        public string labelAdvancedScanning { get { return LocalizationManager.GetLocalizedString("advanced_scanning"); } }
        public string labelWithMivolixScan { get { return LocalizationManager.GetLocalizedString("with_mivolix_scan"); } }
        public string labelPhotoScanning { get { return LocalizationManager.GetLocalizedString("photo_scanning"); } }
        public string labelWithFastFoto { get { return LocalizationManager.GetLocalizedString("with_fast_foto"); } }
        public string labelReceiptScanning { get { return LocalizationManager.GetLocalizedString("receipt_scanning"); } }
        public string labelWithReceiptOrganizer { get { return LocalizationManager.GetLocalizedString("with_receipt_organizer"); } }
       
    }
}
