/*
 * Two choices for which buttons an error dialog offers.
 */
namespace FastFotoCore.ErrorMessageDialog.Enum
{
    public enum ErrorMessageButton
    {
        Ok,
        Continue
    }
}
