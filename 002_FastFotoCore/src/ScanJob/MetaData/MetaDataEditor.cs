/*
 * Reads and rewrites the segment headers of a JPEG held in a seekable, writable stream. GetHeaders
 * walks the marker segments from the current position and returns each payload as ASCII text, and
 * GetCustomMetadata searches those payloads for the XMP packet to read the FFMetaData flags.
 * AddMetaInfo first strips every APP1 segment with RemoveApp1. It then inserts an optional date
 * segment and a new XMP packet after the first segment that has a length, and writes the rest of
 * the file after them. All the walks share the same marker rules and read two-byte big-endian
 * lengths that count their own two bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace FastFotoCore.ScanJob.MetaData
{
    public class MetaDataEditor
    {
        // APP1 section marker for EXIF Metadata
        private static byte[] _dateTimeOriginalTemplate = new byte[] {0xFF, 0xE1, 0x00, 0x48, 0x45, 0x78, 0x69, 0x66, 0x00, 0x00, 0x49, 0x49, 0x2A, 0x00, 
            0x08, 0x00, 0x00, 0x00, 0x01, 0x00, 0x69, 0x87, 0x04, 0x00, 0x01, 0x00, 0x00, 0x00, 0x1A, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01, 0x00,
            0x03, 0x90, 0x02, 0x00, 0x14, 0x00, 0x00, 0x00, 0x2C, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// A payload is treated as the XMP packet when its ASCII text starts with this prefix,
        /// which is also how the packets written by AddMetaInfo begin.
        /// </summary>
        private const string _xmpHeader = "http://ns.adobe.com/xap/1.0/\0<?xpacket";

        /// <summary>
        /// Reads from wherever the stream is positioned. The walk stops at the first byte pair that
        /// is not a marker: 0xFF 0x00 (a stuffed byte), 0xFF 0xFF (fill) and the compressed data
        /// after a start-of-scan header all end it. SOI, EOI and RST markers carry no length, so
        /// they are skipped without reading one.
        /// </summary>
        private static List<string> GetHeaders(Stream stream)
        {
            List<string> headers = new List<string>();

            byte[] buffer = new byte[2];

            while (stream.Position != stream.Length)
            {
                if (stream.Read(buffer, 0, 2) != 2 || buffer[0] != 0xFF || buffer[1] == 0 || buffer[1] == 0xFF)
                {
                    break;
                }

                JpegMarkers marker = (JpegMarkers)(buffer[1]);
                if (marker == JpegMarkers.SOI || marker == JpegMarkers.EOI)
                {
                    continue;
                }

                // ignore restart markers [RST]
                if (marker >= JpegMarkers.RST0 && marker <= JpegMarkers.RST7)
                {
                    continue;
                }

                byte[] length = new byte[2];
                if (stream.Read(length, 0, 2) != 2)
                {
                    break;
                }

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(length);
                }

                // The stored length includes its own two bytes. Bytes 0x00 0x10 read as 16 once
                // reversed on a little-endian machine, which leaves 14 bytes of payload.
                long dataLength = BitConverter.ToUInt16(length, 0) - 2;
                byte[] data = new byte[dataLength];

                stream.Read(data, 0, (int)dataLength);

                // ASCII decoding turns every byte above 0x7F into '?', so this text suits prefix
                // and markup searches but does not keep non-ASCII content exactly.
                headers.Add(System.Text.Encoding.ASCII.GetString(data));
            }

            return headers;
        }

        /// <summary>
        /// Returns null when no XMP packet is found or when its ff:FFMetaData element is missing or
        /// empty. If several payloads start with the XMP prefix, the last one is used, because the
        /// loop does not stop at the first match.
        /// </summary>
        public static FFMetaData GetCustomMetadata(Stream stream)
        {
            FFMetaData ffmetaData = null;
            List<string> headers = GetHeaders(stream);

            string xmpHeader = null;
            foreach (string header in headers)
            {
                if (header.StartsWith(_xmpHeader))
                {
                    xmpHeader = header;
                }
            }

            if (!string.IsNullOrEmpty(xmpHeader))
            {
                // [^<]* always succeeds, possibly with length zero. Removing the match drops the
                // namespace prefix and its zero byte, so the XML text starts at <?xpacket.
                Match matcher = Regex.Match(xmpHeader, "[^<]*");
                if (matcher.Success)
                {
                    xmpHeader = xmpHeader.Remove(0, matcher.Length);
                    string serializedMetaData = "";
                    XmlDocument xmlDocument = new XmlDocument();
                    // With no resolver set, LoadXml fetches no external DTDs or entities.
                    // Malformed XML makes LoadXml throw an XmlException, which leaves this method.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.LoadXml(xmpHeader);
                    // Only the first ff:FFMetaData element is read.
                    foreach (XmlNode node in xmlDocument.GetElementsByTagName("ff:FFMetaData"))
                    {
                        serializedMetaData = node.InnerText;
                        break;
                    }
                    if (!string.IsNullOrEmpty(serializedMetaData))
                    {
                        ffmetaData = FFMetaData.GetFromByte(serializedMetaData);
                    }
                }
            }

            return ffmetaData;
        }

        private const string _xmpTemplatePart1 = "http://ns.adobe.com/xap/1.0/\0<?xpacket begin='";
        private const string _xmpTemplatePart2 = "' id='W5M0MpCehiHzreSzNTczkc9d'?><x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"><rdf:Description rdf:about=\"\" xmlns:ff=\"http://photometa.example/1.0/\"><ff:FFMetaData>{2}</ff:FFMetaData></rdf:Description><rdf:Description rdf:about=\"\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\"/><rdf:Description rdf:about=\"\"/><rdf:Description rdf:about=\"\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:subject><rdf:Bag xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">{0}</rdf:Bag></dc:subject></rdf:Description></rdf:RDF></x:xmpmeta>{1}<?xpacket end = 'w' ?>";
        private const string _liTemplate = "<rdf:li>{0}</rdf:li>";

        /// <summary>
        /// Replaces the APP1 segments (date and XMP) that the file holds with new ones, right after
        /// the first segment with a length, rewriting the rest of the file after them.
        /// </summary>
        public static void AddMetaInfo(Stream stream, string[] tags, DateTime? dateTime, FFMetaData ffMeta)
        {
            // RemoveApp1 leaves the stream at position 0, so the loop below starts at the SOI
            // marker and finds the first segment that carries a length.
            RemoveApp1(stream);
            byte[] buffer = new byte[2];

            long sectionPosition = 0;

            while (stream.Position != stream.Length)
            {
                if (stream.Read(buffer, 0, 2) != 2 || buffer[0] != 0xFF || buffer[1] == 0 || buffer[1] == 0xFF)
                {
                    break;
                }

                JpegMarkers marker = (JpegMarkers)(buffer[1]);
                if (marker == JpegMarkers.SOI || marker == JpegMarkers.EOI)
                {
                    continue;
                }

                // ignore restart markers [RST]
                if (marker >= JpegMarkers.RST0 && marker <= JpegMarkers.RST7)
                {
                    continue;
                }

                byte[] length = new byte[2];
                if (stream.Read(length, 0, 2) != 2)
                {
                    break;
                }

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(length);
                }

                long dataLength = BitConverter.ToUInt16(length, 0);
                // This is the end of that first segment and becomes the insertion point. For
                // example, with its marker at offset 2 and length bytes 0x00 0x10, Position is 6
                // after the length is read, so sectionPosition = 6 - 2 + 16 = 20.
                sectionPosition = stream.Position - 2 + dataLength;
                break;
            }

            // Zero means no segment with a length was found, and the stream is left as RemoveApp1
            // made it.
            if (sectionPosition > 0)
            {
                // save the remainder of the data stream
                byte[] buf = new byte[stream.Length - sectionPosition];
                stream.Seek(sectionPosition, SeekOrigin.Begin);
                stream.Read(buf, 0, (int)(stream.Length - sectionPosition));
                // Back at the insertion point, the new segments overwrite the saved bytes and buf
                // is written after them. At least the XMP segment is always inserted, so the
                // stream only grows and no old tail bytes are left over.
                stream.Seek(sectionPosition, SeekOrigin.Begin);

                if (dateTime.HasValue)
                {
                    stream.Write(_dateTimeOriginalTemplate, 0, _dateTimeOriginalTemplate.Length);
                    // The pattern yields 19 characters plus the appended '\0', so 20 ASCII bytes
                    // follow the template.
                    var strDate = dateTime.Value.ToString("yyyy:MM:dd HH:mm:ss" + '\0', CultureInfo.InvariantCulture);
                    var bytesDate = System.Text.Encoding.ASCII.GetBytes(strDate);
                    stream.Write(bytesDate, 0, bytesDate.Length);
                    sectionPosition = stream.Position;
                }

                string tagsData = string.Empty;
                // Aggregate throws on an empty sequence, so it runs only when there is at least
                // one tag. With no tags the rdf:Bag stays empty.
                if (tags.Length > 0)
                {
                    // & is replaced first so that the ampersands of the entities added afterwards
                    // are not escaped again. For example, a<b becomes a&lt;b, not a&amp;lt;b.
                    tagsData = tags
                        .Select(it => it.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;"))
                        .Select(it => string.Format(_liTemplate, it))
                        .Aggregate((acc, it) => acc + it);
                }

                byte[] xmpTemplatePart1 = System.Text.Encoding.ASCII.GetBytes(_xmpTemplatePart1);
                // About 2 KB of spaces padding the packet so it can be edited in place later.
                // UTF-8, as the BOM written before it says, so tags keep their accents.
                byte[] xmpTemplatePart2 = System.Text.Encoding.UTF8.GetBytes(string.Format(_xmpTemplatePart2, tagsData, new string(' ', 1024 * 2 + 1), ffMeta.GetSerializedValue()));

                stream.Write(new byte[] { 0xFF, 0xE1 }, 0, 2); // app1 marker
                // The segment length counts its own 2 bytes, the ASCII prefix, the 3 BOM bytes and
                // the UTF-8 body, but not the two marker bytes. Like every JPEG segment length, it
                // is stored big-endian.
                byte[] appDataLength = BitConverter.GetBytes((ushort)(2 + xmpTemplatePart1.Length + 3 + xmpTemplatePart2.Length));
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(appDataLength);
                }

                stream.Write(appDataLength, 0, 2);
                stream.Write(xmpTemplatePart1, 0, xmpTemplatePart1.Length);
                stream.Write(new byte[] { 0xEF, 0xBB, 0xBF }, 0, 3); // BOM
                stream.Write(xmpTemplatePart2, 0, xmpTemplatePart2.Length);
                stream.Write(buf, 0, buf.Length);
                stream.Flush();
            }
        }

        /// <summary>
        /// Walks the segments from the current position. The bytes before the first APP1 are read
        /// once, and the bytes after the most recent APP1 are read each time one is found. Other
        /// segments are skipped by their length. If any APP1 was found, the stream becomes the
        /// before-bytes followed by the after-bytes, truncated to that size. For example, one
        /// 100-byte APP1 at offset 20 in a 1000-byte file leaves 900 bytes. The stream ends at
        /// position 0 whether or not anything was removed.
        /// </summary>
        private static void RemoveApp1(Stream stream)
        {
            byte[] beforeSectionData = null;

            byte[] afterSectionData = null;

            while (stream.Position < stream.Length)
            {
                byte[] buffer = new byte[2];

                if (stream.Read(buffer, 0, 2) != 2 || buffer[0] != 0xFF || buffer[1] == 0 || buffer[1] == 0xFF)
                {
                    break;
                }

                JpegMarkers marker = (JpegMarkers)(buffer[1]);

                if (marker == JpegMarkers.SOI || marker == JpegMarkers.EOI)
                {
                    continue;
                }

                if (marker >= JpegMarkers.RST0 && marker <= JpegMarkers.RST7)
                {
                    continue;
                }

                if (marker == JpegMarkers.APP1)
                {
                    long sectionStart = stream.Position - 2;//two bytes for marker
                    long sectionEnd = GetPositionAfterSection(stream);

                    if (beforeSectionData == null)
                    {
                        beforeSectionData = new byte[sectionStart];
                        // Reading the prefix moves the position; the seek to sectionEnd below puts
                        // the walk back just after this APP1.
                        stream.Seek(0, SeekOrigin.Begin);
                        stream.Read(beforeSectionData, 0, beforeSectionData.Length);
                    }
                    afterSectionData = new byte[stream.Length - sectionEnd];
                    stream.Seek(sectionEnd, SeekOrigin.Begin);
                    stream.Read(afterSectionData, 0, afterSectionData.Length);
                    stream.Seek(sectionEnd, SeekOrigin.Begin);
                }
                else
                {
                    var sectionLength = ReadSectionLength(stream);
                    var offset = sectionLength - 2;//two bytes for length
                    stream.Seek(offset, SeekOrigin.Current);//skip section
                }                
            }
            stream.Seek(0, SeekOrigin.Begin);
            if (beforeSectionData == null)
                return;
            stream.Write(beforeSectionData, 0, beforeSectionData.Length);
            stream.Write(afterSectionData, 0, afterSectionData.Length);
            // Truncation drops the old tail, which is now shorter by the removed APP1 bytes.
            stream.SetLength(stream.Position);
            stream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Returns 0 when fewer than two bytes remain. Otherwise it returns the big-endian length,
        /// which includes the two length bytes themselves.
        /// </summary>
        private static long ReadSectionLength(Stream stream)
        {
            byte[] length = new byte[2];
            if (stream.Read(length, 0, 2) != 2)
            {
                return 0;
            }

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(length);
            }

            return BitConverter.ToUInt16(length, 0);
        }

        /// <summary>
        /// Expects the stream to sit right after a marker. After the length is read, subtracting 2
        /// steps back to the start of the length field, so the sum is the offset of the next
        /// marker.
        /// </summary>
        private static long GetPositionAfterSection(Stream stream)
        {
            var dataLength = ReadSectionLength(stream);
            return stream.Position - 2 + dataLength;
        }
    }
}
