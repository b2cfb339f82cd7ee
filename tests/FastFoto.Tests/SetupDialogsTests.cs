/*
 * Shows each setup dialog modally, presses one of its buttons from the Shown event, and checks the
 * DialogResult that ShowDialog returns. The extern alias takes LocalizationManager and the dialog
 * types from the setup assembly. The dialogs read their texts from the static currentLanguage,
 * which the constructor sets to English and the French test puts back. Buttons are found by
 * control name, so renaming one in a dialog breaks these tests.
 */
extern alias setup;
using System;
using System.Linq;
using System.Windows.Forms;
using setup::FastFotoSetup.View;
using setup::InstallerWinUi.Model;
using Xunit;

namespace FastFoto.Tests
{
    /// <summary>
    /// The setup dialogs, shown modally under Xvfb, with a button pressed once they are up.
    /// </summary>
    public class SetupDialogsTests
    {
        public SetupDialogsTests()
        {
            LocalizationManager.Init();
            LocalizationManager.currentLanguage = "English";
        }

        /// <summary>
        /// Shown fires once the modal loop is running, so the click ends ShowDialog with that
        /// button's result. whileShown runs first, while the dialog is visible. The using disposes
        /// the dialog afterwards, since a form shown with ShowDialog is not disposed when it
        /// closes.
        /// </summary>
        private static DialogResult Press(Form dialog, string buttonName, Action<Form> whileShown = null)
        {
            dialog.Shown += (sender, args) =>
            {
                whileShown?.Invoke(dialog);
                ((Button)dialog.Controls[buttonName]).PerformClick();
            };
            using (dialog)
                return dialog.ShowDialog();
        }

        /// <summary>
        /// Called while the dialog is shown, because a control's Visible reads false while its form
        /// is hidden. Names are sorted so that the comparison ignores control order, and buttons
        /// hidden for other button sets are left out.
        /// </summary>
        private static string[] VisibleButtons(Form dialog)
        {
            return dialog.Controls.OfType<Button>().Where(button => button.Visible).Select(button => button.Name).OrderBy(name => name).ToArray();
        }

        [Fact]
        public void CancelSetupAnswersYesOrCancel()
        {
            Assert.Equal(DialogResult.Yes, Press(new WindowCancelSetup(), "buttonYes"));
            Assert.Equal(DialogResult.Cancel, Press(new WindowCancelSetup(), "buttonNo"));
        }

        [Fact]
        public void RetryCancelShowsRetryAndAnswersRetryOrCancel()
        {
            string[] visible = null;
            // With RetryCancel, only the Retry and Cancel buttons may be visible.
            Assert.Equal(DialogResult.Retry, Press(new WindowMessageDialog("Setup failed.", WindowMessageDialog.Buttons.RetryCancel), "buttonRetry", dialog => visible = VisibleButtons(dialog)));
            Assert.Equal(new[] { "buttonCancel", "buttonRetry" }, visible);
            Assert.Equal(DialogResult.Cancel, Press(new WindowMessageDialog("Setup failed.", WindowMessageDialog.Buttons.RetryCancel), "buttonCancel"));
        }

        [Fact]
        public void OkCancelShowsOkAndAnswersOkOrCancel()
        {
            string[] visible = null;
            Assert.Equal(DialogResult.OK, Press(new WindowMessageDialog("Ready.", WindowMessageDialog.Buttons.OkCancel), "buttonOk", dialog => visible = VisibleButtons(dialog)));
            Assert.Equal(new[] { "buttonCancel", "buttonOk" }, visible);
            Assert.Equal(DialogResult.Cancel, Press(new WindowMessageDialog("Ready.", WindowMessageDialog.Buttons.OkCancel), "buttonCancel"));
        }

        [Fact]
        public void TextsComeFromTheChosenLanguage()
        {
            LocalizationManager.currentLanguage = "French";
            // Texts are read right after construction, without showing the dialogs, so each dialog
            // must take them from the language current when it is built. labelMessage keeps the
            // given text unchanged.
            using (var cancelSetup = new WindowCancelSetup())
            using (var message = new WindowMessageDialog("Échec.", WindowMessageDialog.Buttons.RetryCancel))
            {
                Assert.Equal("Oui", cancelSetup.Controls["buttonYes"].Text);
                Assert.Equal("Annulation de l'installation de FastFoto", cancelSetup.Controls["labelQuestionHeader"].Text);
                Assert.Equal("Réessayer", message.Controls["buttonRetry"].Text);
                Assert.Equal("Échec.", message.Controls["labelMessage"].Text);
                Assert.Equal("Installation d'MIVOLIX FastFoto", message.Text);
            }
            LocalizationManager.currentLanguage = "English";
        }
    }
}
