/*
 * Supplies localized texts for the Google Drive sync-done screen, and its Done button closes the
 * Google Drive window.
 */
using System.Windows;
using FastFotoWin.ViewModel.Core;
using FastFotoCore.Ui;
using FastFotoCore.Localization;


namespace FastFotoWin.ViewModel.GoogleDrive
{

public class ViewModelGoogleDriveSyncDone : ViewModelCloudServiceSyncDone
{	
	/// <summary>
	/// The leading space is added in front of the localized text.
	/// </summary>
	public override string successText		   { get { return " " + LocalizationManager.GetLocalizedString( "google_drive_sync_done_success" ); } }
	public override string doneButtonText	   { get { return LocalizationManager.GetLocalizedString( "button_ok" ); } }
	public override string titleText		   { get { return LocalizationManager.GetLocalizedString( "google_drive_sync_done_title" ); } }


	protected override void OnButtonDoneClick()
	{
		UiManager.instance.HideWindow( UiWindowName.windowGoogleDrive );
	}
}

}
