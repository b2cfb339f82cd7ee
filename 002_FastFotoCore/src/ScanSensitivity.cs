/*
 * Four sensitivity levels, Low through High plus All, numbered 0 to 3.
 */
namespace FastFotoCore
{
    public enum ScanSensitivity
    {
        Low,
        Medium,
        High,
        All
    }
}
