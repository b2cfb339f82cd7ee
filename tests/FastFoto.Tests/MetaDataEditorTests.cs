/*
 * Writes a date, keyword tags and flags into an in-memory JPEG and reads them back, searching the
 * raw bytes for the date and the XML list items, then decodes the image to show it still loads.
 * MakeJpeg builds the small solid-colour JPEGs that these tests and the photo processor and scan
 * job tests use as input. A second call on the same stream is expected to replace the earlier
 * values in place without changing the stream length. A JPEG with no metadata gives null.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using FastFotoCore.ScanJob.MetaData;
using Xunit;

namespace FastFoto.Tests
{
    public class MetaDataEditorTests
    {
        /// <summary>
        /// Fills the whole bitmap with one colour and encodes it as JPEG. The default 16×12 size is
        /// what the width and height checks below expect.
        /// </summary>
        internal static byte[] MakeJpeg(Color color, int width = 16, int height = 12)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(color);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        [Fact]
        public void AddedDateTagsAndFlagsReadBack()
        {
            // An expandable MemoryStream is used because one built over a byte array has a fixed
            // capacity and cannot grow.
            var stream = new MemoryStream();
            var jpeg = MakeJpeg(Color.Teal);
            stream.Write(jpeg, 0, jpeg.Length);
            // Rewound after writing so that AddMetaInfo sees the JPEG from its first byte. The
            // stream is rewound again before each later read.
            stream.Position = 0;

            MetaDataEditor.AddMetaInfo(stream, new[] { "Beach", "R&D", "Été" }, new DateTime(1985, 7, 1), new FFMetaData { isBack = true, isScanned = true, isAutoEnh = true });

            stream.Position = 0;
            var meta = MetaDataEditor.GetCustomMetadata(stream);
            Assert.True(meta.isBack && meta.isScanned && meta.isAutoEnh);
            Assert.False(meta.isRedEyes || meta.isColorRestored);

            // ASCII decoding turns every non-ASCII byte into '?'. That still leaves the date text
            // and the list items searchable, while "Été" needs the UTF-8 decoding below. The
            // ampersand in "R&D" must appear escaped as &amp; inside the XML.
            var text = Encoding.ASCII.GetString(stream.ToArray());
            Assert.Contains("1985:07:01 00:00:00", text);
            Assert.Contains("<rdf:li>Beach</rdf:li><rdf:li>R&amp;D</rdf:li>", text);
            Assert.Contains("<rdf:li>Été</rdf:li>", Encoding.UTF8.GetString(stream.ToArray()));
            stream.Position = 0;
            using (var image = Image.FromStream(stream))
                Assert.Equal(16, image.Width);
        }

        [Fact]
        public void AddingAgainReplacesTheDateTagsAndFlags()
        {
            var stream = new MemoryStream();
            var jpeg = MakeJpeg(Color.Teal);
            stream.Write(jpeg, 0, jpeg.Length);
            stream.Position = 0;
            MetaDataEditor.AddMetaInfo(stream, new[] { "Old" }, new DateTime(1960, 1, 1), new FFMetaData { isBack = true });
            // The length after one call is the reference for the second call, which must overwrite
            // the earlier metadata rather than add a second copy beside it.
            var onceLength = stream.Length;

            stream.Position = 0;
            MetaDataEditor.AddMetaInfo(stream, new[] { "New" }, new DateTime(1985, 7, 1), new FFMetaData { isRedEyes = true });

            Assert.Equal(onceLength, stream.Length);
            var text = Encoding.ASCII.GetString(stream.ToArray());
            Assert.DoesNotContain("1960:01:01", text);
            Assert.DoesNotContain("<rdf:li>Old</rdf:li>", text);
            Assert.Contains("1985:07:01 00:00:00", text);
            stream.Position = 0;
            var meta = MetaDataEditor.GetCustomMetadata(stream);
            // Flags are replaced as a whole: isBack, set by the first call, is expected to be
            // false after the second call set only isRedEyes.
            Assert.True(meta.isRedEyes);
            Assert.False(meta.isBack);
            stream.Position = 0;
            using (var image = Image.FromStream(stream))
                Assert.Equal(12, image.Height);
        }

        [Fact]
        public void PhotoWithoutMetadataGivesNull()
        {
            Assert.Null(MetaDataEditor.GetCustomMetadata(new MemoryStream(MakeJpeg(Color.Red))));
        }
    }
}
