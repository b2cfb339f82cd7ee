/*
 * A static front for error dialogs. Init stores one IErrorMessageDialogProvider, and both Show
 * overloads pass the message and buttons on to it; the one-argument overload uses
 * ErrorMessageButton.Ok. Init must run before any Show call, because until then the provider field
 * is null and Show throws a NullReferenceException.
 */
using FastFotoCore.ErrorMessageDialog.Enum;

namespace FastFotoCore.ErrorMessageDialog
{
    public static class ErrorMessageDialog
    {
        /// <summary>
        /// HResults of exceptions that need to be treated as NotEnoughSpaceExceptions
        /// </summary>
        public static readonly int[] notEnoughSpaceExceptionHResults = {
            unchecked((int)0x80070070), // ERROR_DISK_FULL
            unchecked((int)0x80070027)  // ERROR_HANDLE_DISK_FULL
        };

        private static IErrorMessageDialogProvider _errorMessageDialogProvider;

        /// <summary>
        /// Replaces any earlier provider, so every later Show call goes to the provider set by the
        /// most recent Init call.
        /// </summary>
        public static void Init(IErrorMessageDialogProvider dialogProvider)
        {
            _errorMessageDialogProvider = dialogProvider;
        }

        public static ErrorMessageDialogResult Show(string message)
        {
            return Show(message, ErrorMessageButton.Ok);
        }

        public static ErrorMessageDialogResult Show(string message, ErrorMessageButton buttons)
        {
            return _errorMessageDialogProvider.Show(message, buttons);
        }
    }
}
