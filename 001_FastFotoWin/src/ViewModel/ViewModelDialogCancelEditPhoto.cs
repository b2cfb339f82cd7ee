using System.Windows;
using FastFotoCore.Localization;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// Asks whether to edit the photos that can be edited when some of the selection can't be.
    /// </summary>
    public class ViewModelDialogCancelEditPhoto : ViewModelDialogConfirm
    {
        public ViewModelDialogCancelEditPhoto(Window windowDialog) : base(windowDialog)
        {
        }

        public override string labelButtonNo => LocalizationManager.GetLocalizedString("button_cancel");

        public override string labelButtonYes => LocalizationManager.GetLocalizedString("button_continue");

        public override string labelWindowName => LocalizationManager.GetLocalizedString("mivolix_fastfoto");

        public override string labelQuestion => LocalizationManager.GetLocalizedString("cant_edit_some_photos");
    }
}
