/*
 * Four named program choices; their values run 0 to 3 in declared order.
 */
namespace FastFotoCore.PushButtonCore
{
    public enum PushButtonProgram
    {
        MivolixFastFoto,
        MivolixScan,
        MivolixDocumentCapturePro,
        MivolixAbbyy
    }
}
