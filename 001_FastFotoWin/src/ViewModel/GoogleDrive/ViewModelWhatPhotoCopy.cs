/*
 * Lets the user pick how Google Drive import works and which kinds of photos to upload. Every
 * checkbox and radio property reads and writes ConfigManager directly, and each setter raises
 * change notifications for the properties derived from it. The constructor writes default choices
 * into ConfigManager. OK saves a restoration point and then either moves to the "is set up" view
 * or closes the window.
 */
using System.Windows;
using FastFotoWin.ViewModel.Core;
using FastFotoCore.Ui;
using FastFotoCore.Config;
using FastFotoCore.Localization;


namespace FastFotoWin.ViewModel.GoogleDrive
{

public class ViewModelWhatPhotoCopy : ViewModelBase
{
	private bool				_isConfigurator;
	public RelayCommand			buttonOk { get; private set; }
	

	public bool  shouldSyncEnh		   { get { return ConfigManager.shouldGoogleDriveSynchronizeEnchancement; } set { ConfigManager.shouldGoogleDriveSynchronizeEnchancement = value; OnPropertyChanged( nameof( visibilityChooseAnyOption ) ); OnPropertyChanged( nameof(isButtonOkEnabled) ); } }
	public bool  isSyncEnhEnabled	   { get { return ConfigManager.hasEnchancement; } }
	public bool  shouldSyncOrig		   { get { return ConfigManager.shouldGoogleDriveSynchronizeOriginal; } set { ConfigManager.shouldGoogleDriveSynchronizeOriginal = value; OnPropertyChanged( nameof( visibilityChooseAnyOption ) ); OnPropertyChanged( nameof(isButtonOkEnabled) ); } }
	/// <summary>
	/// Original photos can be chosen unless enhancements exist and are applied to the original.
	/// </summary>
	public bool  isSyncOrigEnabled	   { get { return ! ConfigManager.hasEnchancement || ! ConfigManager.shouldApplyEnchancementsToOriginal; } }
	public bool  shouldSyncBack		   { get { return ConfigManager.shouldGoogleDriveSynchronizeBacksides; } set { ConfigManager.shouldGoogleDriveSynchronizeBacksides = value; OnPropertyChanged( nameof( visibilityChooseAnyOption ) ); OnPropertyChanged( nameof(isButtonOkEnabled) ); } }
	public bool  isSyncBackEnabled	   { get { return ConfigManager.shouldScanPhotoBack; } }
	
	public bool  shouldImportAutomatically  { get { return ConfigManager.shouldImportAutomaticallyGoogleDrive; } set { ConfigManager.shouldImportAutomaticallyGoogleDrive = value; OnPropertyChanged( nameof( shouldImportAutomatically ) ); OnPropertyChanged( nameof( shouldImportManually ) ); OnPropertyChanged( nameof( visibilityChooseAnyOption ) ); OnPropertyChanged( nameof( visibilityWhatPhotosUpload ) ); OnPropertyChanged( nameof(isButtonOkEnabled) ); } }
	/// <summary>
	/// Backs the second radio button. It inverts the same config flag, so both radio properties are
	/// notified together.
	/// </summary>
	public bool  shouldImportManually	   { get { return ! ConfigManager.shouldImportAutomaticallyGoogleDrive; } set { ConfigManager.shouldImportAutomaticallyGoogleDrive = ! value; OnPropertyChanged( nameof( shouldImportAutomatically ) ); OnPropertyChanged( nameof( shouldImportManually ) ); OnPropertyChanged( nameof( visibilityChooseAnyOption ) ); OnPropertyChanged( nameof( visibilityWhatPhotosUpload ) ); OnPropertyChanged( nameof(isButtonOkEnabled) ); } }

	/// <summary>
	/// Manual import is always acceptable. Automatic import needs at least one photo kind selected,
	/// so unticking all three with automatic on disables OK.
	/// </summary>
	public bool       isButtonOkEnabled			{ get { return shouldImportManually || shouldSyncOrig || shouldSyncEnh || shouldSyncBack; } }
	/// <summary>
	/// Uses Hidden rather than Collapsed so the warning keeps its layout space when not shown.
	/// </summary>
	public Visibility visibilityChooseAnyOption { get { return ! isButtonOkEnabled ? Visibility.Visible : Visibility.Hidden; } }
	/// <summary>
	/// The list of what to upload only takes up space when import is automatic.
	/// </summary>
	public Visibility visibilityWhatPhotosUpload{ get { return shouldImportAutomatically ? Visibility.Visible : Visibility.Collapsed; } }


	public ViewModelWhatPhotoCopy( params object[] parameters )
	{
		buttonOk = new RelayCommand( OnClickOk );
		// The defaults overwrite any earlier config values. Enhanced photos are picked when
		// enhancements exist, otherwise originals, with backsides off and manual import on.
		shouldSyncEnh = isSyncEnhEnabled;
		shouldSyncOrig = ! isSyncEnhEnabled;
		shouldSyncBack = false;
		shouldImportAutomatically = false;
		// The caller must pass a bool as the first argument, or the cast or the index throws.
		_isConfigurator = (bool)parameters[ 0 ];
	}


	private void  OnClickOk()
	{
		// The choice outlives a Cancel of the settings it was made from.
		ConfigManager.SaveCloudServicesSettingsToRestorationPoint();
		Close();
	}


	private void  Close()
	{
		// In configurator mode the same window moves on to the confirmation view instead of
		// closing.
		if( _isConfigurator )
		{
			UiManager.instance.ShowView( UiViewName.viewGoogleDriveIsSetup, UiWindowName.windowGoogleDrive );
		}
		else
		{
			UiManager.instance.HideWindow( UiWindowName.windowGoogleDrive );
		}
	}


	#region  Localization labels
	public string labelTitle		   { get { return LocalizationManager.GetLocalizedString( "label_what_foto_title_drive" ); } }
	public string labelEnhFoto		   { get { return LocalizationManager.GetLocalizedString( "enchanced_photo" ); } }
	public string labelOrigFoto		   { get { return LocalizationManager.GetLocalizedString( "original_photo" ); } }
	public string labelButtonOk		   { get { return LocalizationManager.GetLocalizedString( "button_ok" ); } }
	public string labelAutomaticallyOrManually		   { get { return LocalizationManager.GetLocalizedString( "automatically_or_manually_google_drive" ); } }
	public string labelButtonAutomaticallyImport	   { get { return LocalizationManager.GetLocalizedString( "automatically_import_photos" ); } }
	public string labelButtonManuallyImport		   { get { return LocalizationManager.GetLocalizedString( "manually_select_photos_to_import" ); } }
	
	public string labelAfterScanningUpload		   { get { return LocalizationManager.GetLocalizedString( "settings_after_scanning_upload_to_google_drive" ); } }
	public string labelSelectWhatToUpload		   { get { return LocalizationManager.GetLocalizedString( "settings_select_what_to_upload_to_google_drive" ); } }
	public string labelCheckboxEnhancedPhotos		   { get { return LocalizationManager.GetLocalizedString( "enhanced_photos" ); } }
	public string labelCheckboxOriginalPhotos		   { get { return LocalizationManager.GetLocalizedString( "original_photos" ); } }
	public string labelCheckboxBacksides		   { get { return LocalizationManager.GetLocalizedString( "backsides" ); } }
	public string labelChooseAnyOptions		   { get { return LocalizationManager.GetLocalizedString( "label_choose_anything_what_to_upload" ); } }

	#endregion
}

}
