using TWAINWorkingGroup;

namespace FastFotoCore.ScanJob
{
    /// <summary>
    /// TWAIN condition codes that the scan job reacts to; each has the number of its TWAIN.STS.
    /// </summary>
    public enum ReturnCode : uint
    {
        TWCC_BUMMER = TWAIN.STS.BUMMER,
        TWCC_NODS = TWAIN.STS.NODS,
        TWCC_MAXCONNECTIONS = TWAIN.STS.MAXCONNECTIONS,
        TWCC_BUSY = TWAIN.STS.BUSY
    }
}
