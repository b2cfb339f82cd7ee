/*
 * Shows a roller-cleaning notification that stays on screen until dismissed, with a view model
 * built around this window.
 */
using System.Windows.Controls;
using FastFotoWin.View.Core;
using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
    public partial class WindowNotificationCleanRollers : WindowCustomNotification
    {
        public WindowNotificationCleanRollers()
        {
            InitializeComponent();
        }

        protected override bool shouldHideAutomatically => false;

        /// <summary>
        /// Each read of this property creates a new view model.
        /// </summary>
        protected override object viewModel => new ViewModelNotificationCleanRollers(this);
    }
}
