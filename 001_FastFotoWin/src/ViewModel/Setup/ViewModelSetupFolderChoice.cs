/*
 * Runs the setup's folder step. It shows ConfigManager's save path, lets the user pick another
 * folder through the WinForms folder dialog, and navigates back to scanner detection or on to the
 * enhancement settings.
 */
using System.Windows.Controls;
using FastFotoCore.Config;
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// The setup's folder step: where the scanned photos go.
    /// </summary>
    public class ViewModelSetupFolderChoice : ViewModelBase
    {

        public ViewModelSetupFolderChoice(Page page)
        {
            buttonChangeFolder = new RelayCommand(OnClickChangeFolder);
            // Going back passes false as the detection page's view parameter, whereas the forward
            // navigation passes no parameter.
            buttonBack = new RelayCommand(() => UiManager.instance.ShowView(UiViewName.viewSetupDetectScanner, UiWindowName.windowSetup, false));
            buttonContinue = new RelayCommand(() => UiManager.instance.ShowView(UiViewName.viewSetupEnhancementSettings, UiWindowName.windowSetup));
        }

        public RelayCommand buttonChangeFolder { get; }
        public RelayCommand buttonBack { get; }
        public RelayCommand buttonContinue { get; }

        public string folderPath => ConfigManager.rootPathToSavePhoto;

        public string labelChooseFolder => LocalizationManager.GetLocalizedString("label_choose_folder");
        public string labelButtonChangeFolder => LocalizationManager.GetLocalizedString("button_change_folder");
        public string labelButtonBack => LocalizationManager.GetLocalizedString("button_back");
        public string labelButtonContinue => LocalizationManager.GetLocalizedString("button_continue");

        private void OnClickChangeFolder()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = folderPath })
            {
                // The path changes only when the dialog returns OK and ConfigManager accepts the
                // folder. Only then is the bound folderPath refreshed, so a rejected choice leaves
                // the old path on screen.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && ConfigManager.TrySetPathToSavePhoto(dialog.SelectedPath))
                    OnPropertyChanged(nameof(folderPath));
            }
        }
    }
}
