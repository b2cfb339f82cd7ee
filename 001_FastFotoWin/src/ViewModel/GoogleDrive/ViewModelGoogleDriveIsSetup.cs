/*
 * Handles the OK button on the screen that confirms Google Drive is set up. If automatic import is
 * on and the photo folder already holds images, it switches the Google Drive window to the upload
 * view. Otherwise it closes the window.
 */
using System.Windows;
using FastFotoWin.ViewModel.Core;
using FastFotoCore.Ui;
using FastFotoCore.Localization;
using FastFotoCore.Config;
using FastFotoCore.Utils;


namespace FastFotoWin.ViewModel.GoogleDrive
{

public class ViewModelGoogleDriveIsSetup : ViewModelBase
{
	public RelayCommand  buttonOk { get; private set; }
	

	public ViewModelGoogleDriveIsSetup()
	{
		buttonOk = new RelayCommand( OnClickOk );
	}


	private void  OnClickOk()
	{
		if( 	ConfigManager.shouldImportAutomaticallyGoogleDrive && 
				FileUtility.GetImagesCountInFolder( ConfigManager.rootPathToSavePhoto ) > 0 )
		{
			// The view's only argument is true, which asks it to offer uploading the images
			// already in the folder.
			UiManager.instance.ShowView( UiViewName.viewGoogleDriveUploadPhotos, UiWindowName.windowGoogleDrive, new object[]{ true } );
		}
		else
		{
			UiManager.instance.HideWindow( UiWindowName.windowGoogleDrive );
		}
	}


	public string  labelAllSetup		   { get { return LocalizationManager.GetLocalizedString( "label_drive_setup_header" ); } }
	public string  labelAfterScanning	   { get { return LocalizationManager.GetLocalizedString( "label_drive_after_scanning" ); } }
	public string  labelOk			   { get { return LocalizationManager.GetLocalizedString( "button_ok" ); } }
	
}

}
