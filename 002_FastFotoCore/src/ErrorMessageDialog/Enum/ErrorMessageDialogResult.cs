/*
 * The single outcome an error dialog reports: it was closed.
 */
namespace FastFotoCore.ErrorMessageDialog.Enum
{
    public enum ErrorMessageDialogResult
    {
        Close
    }
}
