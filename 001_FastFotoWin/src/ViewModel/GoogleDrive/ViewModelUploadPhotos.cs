/*
 * Drives the Google Drive upload view in one of two modes, chosen by the constructor. With
 * shouldUploadOldPhotos true, it first asks whether to upload the photos already in the folder,
 * and only Yes subscribes to GoogleDriveUtility's existing-photo events and starts the upload.
 * Otherwise an upload is already in progress, so the constructor subscribes to the new-photo
 * events and shows progress at once. Each completion or cancel handler unsubscribes what it
 * subscribed to, then either shows the sync-done view or hides the window.
 */
using System.Windows;
using FastFotoWin.ViewModel.Core;
using FastFotoCore.Ui;
using FastFotoCore.Config;
using FastFotoCore.Localization;
using FastFotoCore.Utils;
using FastFotoCore;


namespace FastFotoWin.ViewModel.GoogleDrive
{

public class ViewModelUploadPhotos : ViewModelBase
{
	/// <summary>
	/// Starts at 1 so OnPhotoUploaded never divides by zero before a real total is read.
	/// </summary>
	private int					_totalPhotosCount		  = 1;
	private bool				_isCopying;
	private bool				_isCancelling;
	private int					_uploadedPhotosCount;
	private bool				_shouldUploadPreviouslyScannedPhotos;
	public	RelayCommand		buttonYes { get; private set; }
	public	RelayCommand		buttonNo  { get; private set; }
	public	RelayCommand		buttonCancel    { get; private set; }

	/// <summary>
	/// The setter raises every property, so labelButtonCancel switches between "button_cancel" and
	/// "cancelling".
	/// </summary>
	public	bool				isButtonCancelEnabled { get { return ! _isCancelling; } set { _isCancelling = ! value; PropertyChangedAll( this ); } }
	public	Visibility			isCopyingVisible { get { return  ! _isCopying ? Visibility.Collapsed : Visibility.Visible; } }
	public	Visibility			isQuestionVisibile { get { return  ! _isCopying ? Visibility.Visible : Visibility.Collapsed; } }

	public	string				fotoFolder { get { return ConfigManager.rootPathToSavePhoto; } }
	public int					copyingProgress { get; private set; }
	public	string				labelCopyCount { get; private set; }
	public	string				labelTotalFoto { get; private set; }

	
	public ViewModelUploadPhotos( bool shouldUploadOldPhotos )
	{
		_shouldUploadPreviouslyScannedPhotos = shouldUploadOldPhotos;
		buttonYes = new RelayCommand( OnClickYes );
		buttonNo = new RelayCommand( OnClickNo );

		labelCopyCount = "0";

		if( shouldUploadOldPhotos )
		{
			buttonCancel = new RelayCommand( OnClickCancelUploadingOld );
		}
		else
		{
			// The new-photo mode takes its total here, whereas the old-photo mode reads it in
			// OnClickYes.
			_totalPhotosCount = GoogleDriveUtility.totalUploadingPhotosCount;
			buttonCancel = new RelayCommand( OnClickCancelUploading );

			GoogleDriveUtility.eventOnPhotoUploaded += OnPhotoUploaded;
			GoogleDriveUtility.eventOnPhotoUploadingCompleted += OnUploadingPhotosCompleted;

			labelTotalFoto = "/" + _totalPhotosCount;
			_isCopying = true;
			PropertyChangedAll( this );
		}
	}


	private void  OnClickYes()
	{
		GoogleDriveUtility.eventOnExistingPhotoUploaded += OnPhotoUploaded;
		GoogleDriveUtility.eventOnExistingPhotoUploadingCompleted += OnUploadingOldPhotosCompleted;
		GoogleDriveUtility.RunUploadingExistingPhotos();

		// The total is read after the upload has been started.
		_totalPhotosCount = GoogleDriveUtility.totalExistingPhotosCount;
		labelTotalFoto = "/" + _totalPhotosCount;
		_isCopying = true;
		PropertyChangedAll( this );
	}


	private void  OnUploadingOldPhotosCompleted()
	{
		GoogleDriveUtility.eventOnExistingPhotoUploaded -= OnPhotoUploaded;
		GoogleDriveUtility.eventOnExistingPhotoUploadingCompleted -= OnUploadingOldPhotosCompleted;

		// Success is shown only when every counted photo arrived. Any shortfall just hides the
		// window.
		if( _uploadedPhotosCount == _totalPhotosCount )
		{
			UiManager.instance.ShowView( UiViewName.viewCloudServiceSyncDone, UiWindowName.windowGoogleDrive, new object[]{ CloudServiceName.googleDrive } );
		}
		else
		{
			UiManager.instance.HideWindow( UiWindowName.windowGoogleDrive );
		}
	}


	private void  OnPhotoUploaded()
	{
		_uploadedPhotosCount ++;
		labelCopyCount = _uploadedPhotosCount.ToString();
		// Integer percent, rounded down: 3 of 8 gives 300 / 8 = 37.
		copyingProgress = _uploadedPhotosCount * 100 / _totalPhotosCount;
		OnPropertyChanged( nameof( copyingProgress ) );
		OnPropertyChanged( nameof( labelCopyCount ) );
	}

	
	private void  OnUploadingOldPhotosCanceled()
	{
		GoogleDriveUtility.eventOnUploadingExistingPhotosCanceled -= OnUploadingOldPhotosCanceled;

		UiManager.instance.HideWindow( UiWindowName.windowGoogleDrive );
	}
	
	
	private void  OnClickNo()
	{
		UiManager.instance.HideWindow( UiWindowName.windowGoogleDrive );
	}

	
	private void  OnClickCancelUploadingOld()
	{
		// Disabling the button first switches its label to the cancelling text.
		isButtonCancelEnabled = false;

		GoogleDriveUtility.eventOnUploadingExistingPhotosCanceled += OnUploadingOldPhotosCanceled;
		// The progress and completion handlers are removed before cancelling, so a late completion
		// cannot show the success view. Only the canceled event closes the window from here on.
		GoogleDriveUtility.eventOnExistingPhotoUploadingCompleted -= OnUploadingOldPhotosCompleted;
		GoogleDriveUtility.eventOnExistingPhotoUploaded -= OnPhotoUploaded;
		GoogleDriveUtility.CancelUploadingExistingPhotos();
	}

	
	private void  OnUploadingPhotosCanceled()
	{
		GoogleDriveUtility.eventOnUploadingPhotosCanceled -= OnUploadingPhotosCanceled;

		UiManager.instance.HideWindow( UiWindowName.windowGoogleDrive );
	}


	private void  OnUploadingPhotosCompleted()
	{
		GoogleDriveUtility.eventOnPhotoUploaded -= OnPhotoUploaded;
		GoogleDriveUtility.eventOnPhotoUploadingCompleted -= OnUploadingPhotosCompleted;

		if( _uploadedPhotosCount == _totalPhotosCount )
		{
			UiManager.instance.ShowView( UiViewName.viewCloudServiceSyncDone, UiWindowName.windowGoogleDrive, new object[]{ CloudServiceName.googleDrive } );
		}
		else
		{
			UiManager.instance.HideWindow( UiWindowName.windowGoogleDrive );
		}
	}


	private void  OnClickCancelUploading()
	{
		isButtonCancelEnabled = false;

		GoogleDriveUtility.eventOnUploadingPhotosCanceled += OnUploadingPhotosCanceled;
		GoogleDriveUtility.eventOnPhotoUploadingCompleted -= OnUploadingPhotosCompleted;
		GoogleDriveUtility.eventOnPhotoUploaded -= OnPhotoUploaded;
		GoogleDriveUtility.CancelUploadingPhotos();
	}
	
	
	#region  Localization labels
	/// <summary>
	/// "label_question_title_drive" while the question is shown, then an uploading title that
	/// depends on the mode.
	/// </summary>
	public string labelTitle			   { get { return LocalizationManager.GetLocalizedString( _isCopying ? (  _shouldUploadPreviouslyScannedPhotos ? "label_uploading_old_title" : "label_uploading_title" ) : "label_question_title_drive" ); } }
	/// <summary>
	/// Counts the images in the folder each time the label is read.
	/// </summary>
	public string labelNoticed		   { get { return string.Format( LocalizationManager.GetLocalizedString( "label_contains_foto_count" ),  FileUtility.GetImagesCountInFolder( ConfigManager.rootPathToSavePhoto ) ); } }
	public string labelWouldYouLike	   { get { return LocalizationManager.GetLocalizedString( "label_would_you_like_upload_drive" ); } }
	public string labelButtonYes		   { get { return LocalizationManager.GetLocalizedString( "button_yes" ); } }
	public string labelButtonNo		   { get { return LocalizationManager.GetLocalizedString( "button_cancel" ); } }
	public string labelPleaseWait		   { get { return LocalizationManager.GetLocalizedString( "label_uploading_please_wait" ); } }
	public string labelButtonCancel	   { get { return LocalizationManager.GetLocalizedString( isButtonCancelEnabled ? "button_cancel" : "cancelling" ); } }
	#endregion
}

}
