/*
 * Binds a new enhancement-settings view model on each Show after releasing the previous one's
 * resources, and sets its shouldApplyToCopy flag when a click leaves the clicked checkbox as the
 * only one of three that is checked.
 */
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using System.Linq;

using FastFotoCore;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;

using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
    /// <summary>
    /// Interaction logic for PageSetupEnhancementSettings.xaml
    /// </summary>
    [AttView(UiViewName.viewSetupEnhancementSettings)]
    public partial class PageSetupEnhancementSettings : Page, IView
    {
        public PageSetupEnhancementSettings()
        {
            this.InitializeComponent();
        }

        public void Show(params object[] parameters)
        {
            if (this.DataContext != null)
            {
                // If DataContext holds another type, this gives null and nothing is released.
                var viewModel = this.DataContext as ViewModelSetupEnhancementSettings;
                viewModel?.ReleaseResources();
            }
            this.DataContext = new ViewModelSetupEnhancementSettings();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var checkedCheckBoxes = new List<CheckBox>() { checkBoxAutoEnhance, checkBoxRemoveRedEyes, checkBoxRestoreColors }
                    .Where(checkBox => checkBox.IsChecked == true);
            // Example: checking Restore Colors while the other two are off sets the flag;
            // unchecking Remove Red Eyes so that only Auto Enhance stays checked does not, because
            // the sender differs.
            if (checkedCheckBoxes.Count() == 1 && sender == checkedCheckBoxes.First())
            {
                ViewModelSetupEnhancementSettings viewModel = this.DataContext as ViewModelSetupEnhancementSettings;
                viewModel.shouldApplyToCopy = true;
            }
        }
    }
}
