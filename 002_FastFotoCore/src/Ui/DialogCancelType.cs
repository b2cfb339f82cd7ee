/*
 * Ten cancel-dialog kinds covering scanning, setup, editing, photos and cloud uploads; values run
 * 0 to 9.
 */
namespace FastFotoCore.Ui
{
    public enum DialogCancelType
    {
        CancelScanning,
        CancelEnhancement,
        CancelSettingsChanges,
        CancelSetup,
        CancelCrop,
        CancelDeletePhoto,
        PhotosIsNotSetup,
        CancelEditPhoto,
        CancelUploadDropbox,
        CancelUploadGoogleDrive
    }
}
