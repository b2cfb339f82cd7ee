/*
 * Uploads the file paths of the selected photos to Dropbox or Google Drive. Each handler turns
 * allSelectedFoto into a list of paths and stops with a message if it is empty. When the service
 * is not configured, the handler starts that service's setup or login flow instead of uploading.
 * When the service's automatic-import setting is on, a cancel dialog asks first, and only a Yes
 * answer lets the upload go on. A started upload is followed by showing the service's view and
 * window.
 */
#region

using System;
using System.Linq;
using System.Windows;
using FastFotoCore.Config;
using FastFotoCore.Dropbox;
using FastFotoCore.ErrorMessageDialog;
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.Model.Data;
using FastFotoWin.Utility;
using FastFotoWin.ViewModel.Core;
using FastFotoWin.ViewModel.MainWindowComponents.Core;
using FastFotoWin.ViewModel;
using FastFotoCore;

#endregion

namespace FastFotoWin.ViewModel.MainWindowComponents
{
    public class FotoUploader : MainWindowComponentBase
    {
        public RelayCommand buttonDropbox { get; private set; }
        public RelayCommand buttonGoogleDrive { get; private set; }

        public FotoUploader()
        {
            buttonDropbox = new RelayCommand(OnClickDropbox, IsCanClickUploadAndShareButtons);
            buttonGoogleDrive = new RelayCommand(OnClickGoogleDrive, IsCanClickUploadAndShareButtons);
        }

        private void OnClickDropbox()
        {
            // Paths are collected before any service check, so an empty selection is refused
            // first, even for an unconfigured service.
            var allSelectedFotoPaths = allSelectedFoto
                .Select(itPhoto => itPhoto.path)
                .ToList();

            if (allSelectedFotoPaths.Count == 0)
            {
                ErrorMessageDialog.Show("You have not selected any photo.");
                return;
            }
            if (ConfigManager.isDropboxConfigured)
            {
                // Yes is the default, so with automatic import off the upload proceeds without a
                // prompt.
                var result = System.Windows.MessageBoxResult.Yes;
                if (ConfigManager.shouldImportAutomaticallyDropbox)
                    result = ViewModelDialogCancel.ShowDialog(UiWindowName.windowCancel,
                                                              DialogCancelType.CancelUploadDropbox);
                if (result == System.Windows.MessageBoxResult.Yes)
                {
                    // A failed sync is treated as a configuration problem. It restarts the Dropbox
                    // setup flow instead of showing an error.
                    if (
                        DropboxManager.TrySyncWithDropbox(allSelectedFotoPaths, false, false))
                    {
                        UiManager.instance.ShowView(UiViewName.viewDropboxCopyFoto, UiWindowName.windowDropbox, false);
                        UiManager.instance.ShowWindow(UiWindowName.windowDropbox);
                    }
                    else
                        DropboxManager.dropboxConfigurator.StartConfigurate();
                }
            }
            else
            {
                DropboxManager.dropboxConfigurator.StartConfigurate();
            }
        }

        private void OnClickGoogleDrive()
        {
            // The token is validated before the connection check, so this call happens even when
            // offline.
            GoogleDriveUtility.ValidateAccessToken();
            if (!NetworkHelper.IsConnectedToTheInternet())
            {
                ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("there_is_no_internet_connection"));
                return;
            }
            
            var allSelectedFotoPaths = allSelectedFoto
                .Select(itPhoto => itPhoto.path)
                .ToList();

            if (allSelectedFotoPaths.Count == 0)
            {
                ErrorMessageDialog.Show("You have not selected any photo.");
                return;
            }
            // When Google Drive is not configured, only Login is called, and the selected paths
            // are not uploaded in this call.
            if (ConfigManager.isGoogleDriveConfigured)
            {
            var result=System.Windows.MessageBoxResult.Yes;
            if (ConfigManager.shouldImportAutomaticallyGoogleDrive)
                result = ViewModelDialogCancel.ShowDialog(UiWindowName.windowCancel,
                                                          DialogCancelType.CancelUploadGoogleDrive);
                if (result == System.Windows.MessageBoxResult.Yes)
                {

                    // The upload is started before its view and window are shown. Unlike the
                    // Dropbox path, no success result is checked here.
                    GoogleDriveUtility.RunUploadingPhotos(allSelectedFotoPaths, false);
                    UiManager.instance.ShowView(UiViewName.viewGoogleDriveUploadPhotos, UiWindowName.windowGoogleDrive, false);
                    UiManager.instance.ShowWindow(UiWindowName.windowGoogleDrive);
                }
            }
            else GoogleDriveUtility.Login();
        }

        public override void ReleaseResources()
        {
            // The component holds nothing of its own to release, so this only logs the call.
            Console.WriteLine("ReleaseResources {0}", this);
        }

        public string labelButtonDropbox => LocalizationManager.GetLocalizedString("button_dropbox");
        public string labelButtonGoogleDrive => LocalizationManager.GetLocalizedString("button_googledrive");
    }
}
