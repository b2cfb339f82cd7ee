/*
 * Contract that shows an error message with the chosen buttons and returns its result.
 */
using FastFotoCore.ErrorMessageDialog.Enum;

namespace FastFotoCore.ErrorMessageDialog
{
    public interface IErrorMessageDialogProvider
    {
        ErrorMessageDialogResult Show(string message, ErrorMessageButton buttons);
    }
}
