/*
 * Displays photo-enhancement progress: Show turns its first parameter into a view model that
 * becomes the DataContext, and UpdateProgress then writes each new count into that same view
 * model.
 */
using System.Windows.Controls;

using FastFotoWin.ViewModel;

using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;

using FastFotoCore.Localization;
using FastFotoCore.ErrorMessageDialog.Enum;

namespace FastFotoWin.View
{
    /// <summary>
    /// アプリ終了直前で行う写真補正の進捗表示画面
    /// </summary>
    [AttView(UiViewName.viewEnhancementProgress)]
    public partial class PageEnhancementProgress : Page, IProgressable, IView
    {
        private ViewModelEnhancementProgress _viewModel;

        public PageEnhancementProgress()
        {
            this.InitializeComponent();
        }

        public void UpdateProgress(int progress)
        {
            // Show must run before this, because _viewModel is only assigned there; the value
            // replaces the count rather than adding to it.
            _viewModel.processedPhotosCount = progress;
        }

        public void Show(params object[] parameters)
        {
            int processedPhotosCount = (int)parameters[0];
            _viewModel = new ViewModelEnhancementProgress(processedPhotosCount);
            DataContext = _viewModel;
        }
    }
}
