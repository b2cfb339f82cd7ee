/*
 * Drives the Facebook share page. It loads the user's name, picture and albums through a
 * FacebookShareModel, lets the user pick an album and write a comment, then switches the window to
 * the progress view and starts the upload. An invalid token from either loader, or the switch-user
 * command, hides the window, opens the login browser and forgets the token. If a token exists once
 * that login window closes, the share view and window are shown again for the same photos.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using FastFotoCore.Config;
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.Model;
using FastFotoWin.View;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel
{
    class ViewModelFacebookShare : ViewModelBase
    {
        public RelayCommand onButtonShareClick { get; set; }
        public RelayCommand onButtonCancelClick { get; set; }
        public RelayCommand onSwitchUserClick { get; set; }

        public ObservableCollection<string> albumsBox { get; set; }
        public Uri userImage { get; set; }
        public string labelUserName { get; set; }

        private string _commentsText;
        /// <summary>
        /// The getter also sets commentsColor: gray when the text is empty and the box is
        /// unfocused, black otherwise. It raises that change so the brush updates together with the
        /// text.
        /// </summary>
        public string commentsBox
        {
            get
            {
                var displayText = _commentsText;
                if (string.IsNullOrEmpty(_commentsText) && _page.commentsBox.IsFocused == false)
                {
                    displayText = "";
                    commentsColor = defaultCommentColor;
                }
                else
                {
                    commentsColor = customCommentColor;
                }
                OnPropertyChanged("commentsColor");
                return displayText;
            }
            set
            {
                // The setter raises no change; the displayed text and color are refreshed only by
                // focus changes through CommentsBoxOnChangedFocus.
                _commentsText = value;
            }
        }
        public string selectedAlbum { get; set; }

        public string cancelButtonText
        {
            get { return LocalizationManager.GetLocalizedString("facebook_button_cancel"); }
        }

        public string tooltipPrivacy
        {
            get { return LocalizationManager.GetLocalizedString("facebook_privacy_tooltip"); }
        }

        public string shareButtonText
        {
            get { return LocalizationManager.GetLocalizedString("facebook_button_share"); }
        }

        public Brush commentsColor { get; set; }

        public string headerText
        {
            get
            {
                // One photo gives no suffix and four give "s"; the count is the first format
                // argument and the suffix the second.
                var pluralSuffix = _photosToUpload.Count > 1 ? "s" : "";
                return string.Format(LocalizationManager.GetLocalizedString("facebook_share_header"), _photosToUpload.Count, pluralSuffix);
            }
        }

        public string albumDescriptionText
        {
            get
            {
                return LocalizationManager.GetLocalizedString("facebook_albums_description");
            }
        }

        public string commentsDescriptionText
        {
            get
            {
                return LocalizationManager.GetLocalizedString("facebook_comments_description");
            }
        }

        public string changeUserText
        {
            get { return LocalizationManager.GetLocalizedString("facebook_change_user"); }
        }

        private PageFacebookShare _page;
        private FacebookShareModel _model;
        /// <summary>
        /// Starts as an empty list and is replaced by the caller's selection in the constructor.
        /// </summary>
        private IList _photosToUpload = new ArrayList();

        private readonly Brush defaultCommentColor = Brushes.Gray;
        private readonly Brush customCommentColor = Brushes.Black;

        public ViewModelFacebookShare(IList selectedPhotos, PageFacebookShare page)
        {
            _page = page;
            // MoveFocus sends focus from the comment box to the next element, so the box starts
            // unfocused and gray.
            _page.commentsBox.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            _page.commentsBox.GotFocus += CommentsBoxOnChangedFocus;
            _page.commentsBox.LostFocus += CommentsBoxOnChangedFocus;
            // Only the reference is stored, so changes the caller makes to the list later reach
            // the upload.
            _photosToUpload = selectedPhotos;
            _model = new FacebookShareModel();
            albumsBox = new ObservableCollection<string>();
            onButtonShareClick = new RelayCommand(OnShareButtonClick);
            onButtonCancelClick = new RelayCommand(() =>
            {
                UiManager.instance.HideWindow(UiWindowName.windowFacebookShare);
                
            });

            onSwitchUserClick = new RelayCommand(OnSwitchUserClick);
            
            LoadUserInfo();
        }

        /// <summary>
        /// Removes the two focus handlers the constructor added to the page's comment box; after
        /// this, focus changes no longer refresh this instance.
        /// </summary>
        public void OnReopen()
        {
            _page.commentsBox.GotFocus -= CommentsBoxOnChangedFocus;
            _page.commentsBox.LostFocus -= CommentsBoxOnChangedFocus;
        }

        private void CommentsBoxOnChangedFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            OnPropertyChanged("commentsBox");
        }

        private void LoadUserInfo()
        {
            _model.GetUserName(OnUserNameLoaded);
            _model.GetAlbums(OnAlbumsLoaded);
        }

        private void OnUserNameLoaded(string name, bool isTokenValid)
        {
            if (isTokenValid)
            {
                labelUserName = string.Format(LocalizationManager.GetLocalizedString("facebook_logged_in"), name);
                OnPropertyChanged("labelUserName");
                userImage = _model.GetUserPhotoUri(_model.userId);
                OnPropertyChanged("userImage");
            }
            else
            {
                // An invalid token sends the user to login instead of filling in the name label.
                OnSwitchUserClick();
            }
        }
        
        private void OnAlbumsLoaded(IEnumerable<string> albumNames, bool isTokenValid)
        {
            if (isTokenValid)
            {
                // Names are appended to whatever albumsBox already holds. The Contains check below
                // keeps the default album from appearing twice.
                foreach (var name in albumNames)
                {
                    albumsBox.Add(name);
                }

                const string DefaultAlbumName = "FastFoto Photos";
                if (!albumsBox.Contains(DefaultAlbumName))
                {
                    albumsBox.Add(DefaultAlbumName);
                }

                // The fixed default album is always the initial selection, whatever albums the
                // account has.
                selectedAlbum = DefaultAlbumName;
                OnPropertyChanged("selectedAlbum");
            }
            else
            {
                OnSwitchUserClick();
            }
        }
        
        private void OnShareButtonClick()
        {
            // The progress view receives this same model before the upload starts, and
            // ViewModelFacebookProgress subscribes to the model's events in its constructor. The
            // upload gets the raw comment text, which is null if the setter never ran.
            UiManager.instance.ShowView(UiViewName.viewFacebookProgress, UiWindowName.windowFacebookShare, _model);
            _model.UploadPhotos(_photosToUpload, selectedAlbum, _commentsText);
        }

        private void OnSwitchUserClick()
        {
            UiManager.instance.HideWindow(UiWindowName.windowFacebookShare);
            // OnLoginWindowClosed is passed to the browser window as an Action parameter, followed
            // by a title string.
            UiManager.instance.ShowWindow(UiWindowName.windowBrowser, BrowserPageName.facebookLogin, (Action) OnLoginWindowClosed, "Facebook Login");
            _model.ForgetAccessToken();
        }

        private void OnLoginWindowClosed()
        {
            // Without a token the share window stays hidden. With one, the share view is rebuilt
            // for the same photos and its window is shown.
            if (!string.IsNullOrEmpty(ConfigManager.facebookAccessToken))
            {
                UiManager.instance.ShowView(UiViewName.viewFacebookShare, UiWindowName.windowFacebookShare, _photosToUpload);
                UiManager.instance.ShowWindow(UiWindowName.windowFacebookShare, _photosToUpload);
            }
        }
    }
}
