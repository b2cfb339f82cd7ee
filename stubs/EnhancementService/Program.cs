// Stand-in for the external enhancement program. Called as
//   EnhancementService.exe "<source>" isBack saveOrig restore redEye enhance   (each flag True/False)
// it writes "<base>.jpg", the source as JPEG, when saveOrig is set, and "<base>_a.jpg", the source
// with its levels stretched, when any enhancement is asked for. Exit code 0; 1 when the source
// can't be read.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace EnhancementService
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 6)
                return 2;

            var source = args[0];
            bool saveOrig = bool.Parse(args[2]);
            bool restore = bool.Parse(args[3]), redEye = bool.Parse(args[4]), enhance = bool.Parse(args[5]);
            var baseName = Path.Combine(Path.GetDirectoryName(source), Path.GetFileNameWithoutExtension(source));

            Bitmap image;
            try
            {
                using (var loaded = Image.FromFile(source))
                    image = new Bitmap(loaded);
            }
            catch (Exception e) when (e is IOException || e is OutOfMemoryException || e is ArgumentException)
            {
                Console.Error.WriteLine("Cannot read {0}: {1}", source, e.Message);
                return 1;
            }

            using (image)
            {
                if (saveOrig)
                    image.Save(baseName + ".jpg", ImageFormat.Jpeg);
                if (restore || redEye || enhance)
                {
                    StretchLevels(image);
                    image.Save(baseName + "_a.jpg", ImageFormat.Jpeg);
                }
            }
            return 0;
        }

        /// <summary>
        /// Maps each colour channel's darkest value to 0 and its brightest to 255.
        /// </summary>
        static void StretchLevels(Bitmap image)
        {
            var rect = new Rectangle(0, 0, image.Width, image.Height);
            var data = image.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            var pixels = new byte[data.Stride * image.Height];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);

            int rowBytes = image.Width * 3;
            var low = new[] { 255, 255, 255 };
            var high = new[] { 0, 0, 0 };
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < rowBytes; x++)
                {
                    int value = pixels[y * data.Stride + x], channel = x % 3;
                    low[channel] = Math.Min(low[channel], value);
                    high[channel] = Math.Max(high[channel], value);
                }
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < rowBytes; x++)
                {
                    int i = y * data.Stride + x, channel = x % 3;
                    if (high[channel] > low[channel])
                        pixels[i] = (byte)((pixels[i] - low[channel]) * 255 / (high[channel] - low[channel]));
                }

            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            image.UnlockBits(data);
        }
    }
}
