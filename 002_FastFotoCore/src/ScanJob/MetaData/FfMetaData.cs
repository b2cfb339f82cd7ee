/*
 * Packs the five photo flags of FFMetaData into one byte, written as two lowercase hex digits, and
 * unpacks them again. MetaDataEditor writes that text into an XMP element and reads it back
 * through GetFromByte. dateTag is not part of the packed value.
 */
using System;
using System.Globalization;

namespace FastFotoCore.ScanJob.MetaData
{
    public class FFMetaData
    {
        public bool isRedEyes;
        public bool isAutoEnh;
        public bool isColorRestored;
        public bool isScanned;
        public bool isBack;
        public string dateTag = "";

        public string GetSerializedValue()
        {
            // The bits are: 4 red eyes, 3 auto enhance, 2 colour restored, 1 scanned and 0 back.
            // For example, isRedEyes with isBack gives 16 + 1 = 17, which is written as "11".
            byte value = (byte)((Convert.ToInt64(isRedEyes) << 4) + (Convert.ToInt64(isAutoEnh) << 3) + (Convert.ToInt64(isColorRestored) << 2) +
                           (Convert.ToInt64(isScanned) << 1) + Convert.ToInt64(isBack));

            return $"{value:x2}";
        }

        public static FFMetaData GetFromByte(string serializedValue)
        {
            FFMetaData metaData = new FFMetaData();

            byte flags;
            // Text that is not a single hex byte, such as empty text or a value above ff, leaves
            // every flag false. Bits 5 to 7 of a parsed value are ignored.
            if (byte.TryParse(serializedValue, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out flags))
            {
                metaData.isRedEyes = Convert.ToBoolean((flags >> 4) & 0x1);
                metaData.isAutoEnh = Convert.ToBoolean((flags >> 3) & 0x1);
                metaData.isColorRestored = Convert.ToBoolean((flags >> 2) & 0x1);
                metaData.isScanned = Convert.ToBoolean((flags >> 1) & 0x1);
                metaData.isBack = Convert.ToBoolean(flags & 0x1);
            }

            return metaData;
        }
    }
}
