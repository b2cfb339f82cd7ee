/*
 * Backs the confirmation dialog shown before photos are deleted, owned by the main window and
 * without a header line. Its buttons only store Yes or Cancel in the shared static result that
 * ViewModelDialogCancel.ShowDialog returns. The question text depends on how many photos the main
 * window currently has selected.
 */
using System.Linq;
using System.Windows;
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.Model.Data;
using FastFotoWin.View;

namespace FastFotoWin.ViewModel
{
    public class ViewModelDialogCancelDeleteFoto : ViewModelDialogCancel
    {
        public ViewModelDialogCancelDeleteFoto(Window windowDialog) : base(windowDialog)
        {
            _windowDialog.Owner = (System.Windows.Window)UiManager.instance.GetWindow(UiWindowName.windowMain);
        }

        public override Visibility isLabelQuestionHeaderVisible
        {
            get { return Visibility.Collapsed; }
        }

        protected override void DoOnCancel()
        {
            messageBoxResult = MessageBoxResult.Cancel;
        }

        protected override void DoOnClickYes()
        {
            messageBoxResult = MessageBoxResult.Yes;
        }

        public override string labelButtonNo
        {
            get { return LocalizationManager.GetLocalizedString("button_cancel"); }
        }

        public override string labelButtonYes
        {
            get { return LocalizationManager.GetLocalizedString("button_yes"); }
        }

        public override string labelWindowName
        {
            get { return LocalizationManager.GetLocalizedString("cancel_delete_photo_title"); }
        }

        public override string labelQuestionHeader
        {
            get { return string.Empty; }
        }

        public override string labelQuestion
        {
            get
            {
                // The selection is read each time this label is fetched, so the text follows the
                // main window's list box at that moment.
                var mainWindow = ((WindowMain) UiManager.instance.GetWindow(UiWindowName.windowMain));
                // Every selected item must be a Photo or Cast throws InvalidCastException; photos
                // whose isFotoEnabled is false are left out of the count.
                var photos = mainWindow.photosListBox.SelectedItems.Cast<Photo>().Where(p => p.isFotoEnabled).ToList();
                // Three enabled selected photos give "s", while one or none give an empty suffix;
                // the suffix is the only format argument.
                var pluralSuffix = photos.Count > 1 ? "s" : string.Empty;

                return string.Format(LocalizationManager.GetLocalizedString("cancel_delete_photo_text"), pluralSuffix);
            }
        }
    }
}
