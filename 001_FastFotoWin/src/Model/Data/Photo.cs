/*
 * Wraps one image file for the main window's photo list. The constructor reads the file once
 * through LoadImage, which fills the thumbnail, date tag, write time and writability and then
 * signals every property as changed. RotateImage and Crop decode the full image together with a
 * copy of its metadata, write it back as JPEG through Save, then call LoadImage again so bound
 * views see the new file. The full preview is never cached: each read of image decodes the file
 * again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FastFotoCore;
using FastFotoCore.Utils;
using FastFotoWin.ViewModel.Core;
using FastFotoWin.ViewModel.MainWindowComponents.Enum;

namespace FastFotoWin.Model.Data
{
    /// <summary>
    /// A photo file of the browsed folder: its thumbnail, its preview, its date tag, and the edits
    /// that the main window writes back to the file (rotate, crop).
    /// </summary>
    public class Photo : ViewModelBase
    {
        /// <summary>
        /// Thumbnails are decoded to this width in pixels, and the height follows the image's
        /// aspect ratio.
        /// </summary>
        private const int _thumbnailWidth = 160;
        /// <summary>
        /// JPEG quality, on a scale of 1 to 100, used whenever an edit writes the file back.
        /// </summary>
        private const int _jpegQuality = 95;

        public Photo(string path)
        {
            this.path = path;
            LoadImage();
        }

        public string path { get; }

        public string name => Path.GetFileName(path);

        public DateTime lastWriteTime { get; private set; }

        public DateTime? dateTag { get; private set; }

        /// <summary>
        /// False when the file can't be decoded as an image.
        /// </summary>
        public bool isValidPhoto { get; private set; }

        public bool canWritePhoto { get; private set; }

        /// <summary>
        /// False while the main window's filter hides this kind of photo.
        /// </summary>
        public bool isFotoEnabled { get; private set; } = true;

        /// <summary>
        /// Collapsed rather than Hidden, so a filtered-out photo takes no space in the list.
        /// </summary>
        public Visibility visibility => isFotoEnabled ? Visibility.Visible : Visibility.Collapsed;

        public BitmapSource thumbnail { get; private set; }

        /// <summary>
        /// The full image, decoded on each read for the preview.
        /// </summary>
        public BitmapSource image => isValidPhoto ? Decode(0) : null;

        /// <summary>
        /// Reads the file again after it changed: thumbnail, date tag, write time.
        /// </summary>
        public void LoadImage()
        {
            try
            {
                // The write time is the sort key for photos that have no date tag.
                lastWriteTime = File.GetLastWriteTime(path);
                canWritePhoto = FileUtility.IsFileWritable(path);
                thumbnail = Decode(_thumbnailWidth);
                // The file is opened a second time with delayed creation, so only the metadata is
                // read, not the pixels. FileShare.ReadWrite lets the open succeed while another
                // handle has the file open for writing.
                using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var frame = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                    dateTag = ReadDateTaken(frame.Metadata as BitmapMetadata);
                }
                isValidPhoto = true;
            }
            catch (Exception e) when (e is IOException || e is NotSupportedException || e is UnauthorizedAccessException || e is ArgumentException || e is FileFormatException)
            {
                // A file that is locked, gone or not an image ends up here. The photo is marked
                // invalid with no thumbnail, and image then returns null.
                Log.Debug("photo", "Cannot read photo {0}: {1}", path, e.Message);
                isValidPhoto = false;
                thumbnail = null;
            }

            // All properties are signalled, since any of them may have changed on either success
            // or failure.
            PropertyChangedAll(this);
        }

        public void RotateImage(double degrees)
        {
            BitmapMetadata metadata;
            // The image is fully cached on load, so the stream is closed before Save overwrites
            // the same file.
            var source = DecodeWithMetadata(out metadata);
            // The result is re-encoded as JPEG whatever format the file had before.
            Save(new TransformedBitmap(source, new RotateTransform(degrees)), metadata);
            // Rereads the file so the thumbnail, write time and date tag match the edited image.
            LoadImage();
        }

        /// <summary>
        /// cropRect is in the coordinates of the preview, shown at renderSize.
        /// </summary>
        public void Crop(Rect cropRect, Size renderSize)
        {
            BitmapMetadata metadata;
            var source = DecodeWithMetadata(out metadata);
            // The scale factors map preview units to image pixels. For example, a 4000-pixel-wide
            // image shown 800 wide gives scaleX 5, so a crop at X 100 and 200 wide becomes pixel X
            // 500 and width 1000.
            double scaleX = source.PixelWidth / renderSize.Width, scaleY = source.PixelHeight / renderSize.Height;
            var pixels = new Int32Rect(
                (int)Math.Max(0, Math.Round(cropRect.X * scaleX)),
                (int)Math.Max(0, Math.Round(cropRect.Y * scaleY)),
                0, 0);
            // Width and height are capped at the image's edge. For example, pixel X 3500 with a
            // computed width of 1000 on a 4000-pixel image gives width 500.
            pixels.Width = (int)Math.Min(source.PixelWidth - pixels.X, Math.Round(cropRect.Width * scaleX));
            pixels.Height = (int)Math.Min(source.PixelHeight - pixels.Y, Math.Round(cropRect.Height * scaleY));
            Save(new CroppedBitmap(source, pixels), metadata);
            LoadImage();
        }

        public void UpdateFotoVisibility(List<DisplayFotoType> displayFotoTypes)
        {
            // A photo is shown if All is chosen or if any chosen type matches its file according
            // to FileUtility. An empty list hides every photo.
            isFotoEnabled = displayFotoTypes.Contains(DisplayFotoType.All)
                || displayFotoTypes.Contains(DisplayFotoType.Original) && FileUtility.IsPhotoOriginal(path)
                || displayFotoTypes.Contains(DisplayFotoType.Enchanced) && FileUtility.IsPhotoEnhanced(path)
                || displayFotoTypes.Contains(DisplayFotoType.Backside) && FileUtility.IsPhotoBackside(path);
            OnPropertyChanged(nameof(isFotoEnabled));
            OnPropertyChanged(nameof(visibility));
        }

        /// <summary>
        /// A decodePixelWidth of 0 decodes the image at full size.
        /// </summary>
        private BitmapSource Decode(int decodePixelWidth)
        {
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad reads the whole image before the using block disposes the stream; without
                // it the bitmap would later read from a closed stream.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                bitmap.DecodePixelWidth = decodePixelWidth;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                // Freezing lets the bitmap be used on threads other than the creating one, such as
                // when PhotoCollection builds photos on its background task.
                bitmap.Freeze();
                return bitmap;
            }
        }

        private BitmapSource DecodeWithMetadata(out BitmapMetadata metadata)
        {
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var frame = BitmapFrame.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                // A detached copy of the metadata is handed to Save, or null when the file has
                // none.
                metadata = frame.Metadata?.Clone() as BitmapMetadata;
                return frame;
            }
        }

        /// <summary>
        /// Writes the edited image over the file as JPEG, keeping its metadata (date and tags).
        /// </summary>
        private void Save(BitmapSource edited, BitmapMetadata metadata)
        {
            var encoder = new JpegBitmapEncoder { QualityLevel = _jpegQuality };
            encoder.Frames.Add(BitmapFrame.Create(edited, null, metadata, null));
            // File.Create truncates the file first, which is why the source must already be fully
            // in memory (see DecodeWithMetadata).
            using (var stream = File.Create(path))
                encoder.Save(stream);
        }

        private static DateTime? ReadDateTaken(BitmapMetadata metadata)
        {
            DateTime date;
            // DateTaken is a string and is parsed with the current culture. A missing or
            // unparsable value leaves the photo without a date tag.
            var taken = metadata?.DateTaken;
            if (taken != null && DateTime.TryParse(taken, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                return date;
            return null;
        }
    }
}
