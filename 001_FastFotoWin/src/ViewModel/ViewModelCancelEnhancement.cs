/*
 * Backs the dialog that asks whether to stop photo enhancement, owned by the scan window.
 * Confirming calls CancelEnhancement on the current scan job. Declining falls through to the base
 * class's empty cancel handler, so the job is left running.
 */
using FastFotoCore.Ui;

namespace FastFotoWin.ViewModel
{
    public class ViewModelCancelEnhancement : ViewModelDialogCancel
    {
        public ViewModelCancelEnhancement(System.Windows.Window windowDialog) : base(windowDialog)
        {
            _windowDialog.Owner = (System.Windows.Window)FastFotoCore.Ui.UiManager.instance.GetWindow(UiWindowName.windowScan);
        }

        protected override void DoOnClickYes()
        {
            // With no current scan job, Yes only closes the dialog, since the base class has
            // already hidden the cancel window before this runs.
            if (FastFotoCore.ScanJob.BaseScanJob.currentScanJob != null)
                FastFotoCore.ScanJob.BaseScanJob.currentScanJob.CancelEnhancement();
        }

        public override string labelWindowName
        {
            get { return FastFotoCore.Localization.LocalizationManager.GetLocalizedString("mivolix_fastfoto"); }
        }

        public override string labelQuestionHeader
        {
            get { return FastFotoCore.Localization.LocalizationManager.GetLocalizedString("cancel_enhancement"); }
 
        }

        public override string labelQuestion
        {
            get
            {
                return FastFotoCore.Localization.LocalizationManager.GetLocalizedString("question_cancel_enhancement");
            }
        }
    }
}
