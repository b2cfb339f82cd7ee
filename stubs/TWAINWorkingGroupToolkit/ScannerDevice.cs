// Stand-in for the scanner device behind the TWAIN toolkit stand-in. It offers one source, an
// FF-640, while the variable FASTFOTO_SCANNER_FEED is set (unset: no scanner connected), and
// "scans" the image files of the folder it names, in file-name order. A file whose name ends in
// "_b" is the back side of the page before it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;

namespace TWAINWorkingGroupToolkit
{
    internal class ScannerDevice
    {
        public const string identity = "0,1,0,USA,ENGLISH_USA,FF-640 stand-in scanner";
        public const string feedVariable = "FASTFOTO_SCANNER_FEED";

        private static readonly string[] _imageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };
        private static readonly TimeSpan _timePerPage = TimeSpan.FromMilliseconds(300);

        public struct Page
        {
            public string file;
            public int page;
            public int frame;
            public int width;
            public int height;
        }

        public bool isConnected => Environment.GetEnvironmentVariable(feedVariable) != null;

        /// <summary>
        /// Each page is written as a bitmap into imagePath; an empty or missing feed folder gives an
        /// empty batch.
        /// </summary>
        public IEnumerable<Page> Feed(string imagePath)
        {
            var folder = Environment.GetEnvironmentVariable(feedVariable);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                yield break;

            var files = Directory.GetFiles(folder)
                .Where(file => _imageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                .OrderBy(file => file, StringComparer.Ordinal);
            int pageNumber = 0;
            foreach (var file in files)
            {
                bool isBack = pageNumber > 0 && Path.GetFileNameWithoutExtension(file).EndsWith("_b");
                if (!isBack)
                    pageNumber++;

                Thread.Sleep(_timePerPage);
                var scanned = Path.Combine(imagePath ?? Path.GetTempPath(), "scan_" + Guid.NewGuid().ToString("N") + ".bmp");
                using (var image = Image.FromFile(file))
                {
                    image.Save(scanned, ImageFormat.Bmp);
                    yield return new Page { file = scanned, page = pageNumber, frame = isBack ? 2 : 1, width = image.Width, height = image.Height };
                }
            }
        }
    }
}
