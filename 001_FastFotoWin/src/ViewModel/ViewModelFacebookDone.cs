/*
 * Backs the view shown after a Facebook upload finishes. OK hides the share window, and a second
 * command asks the FacebookShareModel passed in by the caller to show the user's timeline. That
 * timeline request is the model's only use here.
 */
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.Model;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel
{
    class ViewModelFacebookDone : ViewModelBase
    {
        public RelayCommand onButtonOkClick { get; set; }
        public RelayCommand onShowTimelineClick { get; set; }

        public string successText
        {
            // The leading space keeps this text apart from whatever the view places directly
            // before it.
            get { return " " + LocalizationManager.GetLocalizedString("facebook_upload_success"); }
        }

        public string doneButtonText
        {
            get { return LocalizationManager.GetLocalizedString("facebook_button_ok"); }
        }

        public string clickHereText
        {
            get { return LocalizationManager.GetLocalizedString("facebook_done_click_here"); }
        }

        public string toViewOnFacebook
        {
            get { return " " + LocalizationManager.GetLocalizedString("facebook_done_to_view"); }
        }
        
        private FacebookShareModel _model;

        public ViewModelFacebookDone(FacebookShareModel model)
        {
            _model = model;
            onButtonOkClick = new RelayCommand(OnButtonDoneClick);
            onShowTimelineClick = new RelayCommand(ShowTimeline);
        }

        private void OnButtonDoneClick()
        {
            // OK only hides the share window and leaves the model as it is.
            UiManager.instance.HideWindow(UiWindowName.windowFacebookShare);
        }

        private void ShowTimeline()
        {
            _model.ShowUserTimeline();
        }
    }
}
