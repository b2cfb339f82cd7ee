namespace FastFotoCore.ScanJob.MetaData
{
    /// <summary>
    /// The second byte of the JPEG markers that the metadata editor walks past or looks for.
    /// </summary>
    public enum JpegMarkers : byte
    {
        RST0 = 0xD0,
        RST1 = 0xD1,
        RST2 = 0xD2,
        RST3 = 0xD3,
        RST4 = 0xD4,
        RST5 = 0xD5,
        RST6 = 0xD6,
        RST7 = 0xD7,
        SOI = 0xD8,
        EOI = 0xD9,
        APP1 = 0xE1
    }
}
