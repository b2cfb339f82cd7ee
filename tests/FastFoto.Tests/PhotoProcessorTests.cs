/*
 * Runs a PhotoProcessor on one JPEG marked as coming from the desktop program, waits on its
 * processed event, then checks the reported paths and that the source file goes away. The second
 * test pins FileUtility's name rules. An original ends in an underscore and four digits, "_a"
 * marks an enhanced photo and "_b" a back side. "Trip_001" and an upper-case ".JPG" are not
 * accepted.
 */
using System;
using System.IO;
using System.Threading;
using FastFotoCore.Config;
using FastFotoCore.ScanJob;
using FastFotoCore.Utils;
using Xunit;

namespace FastFoto.Tests
{
    public class PhotoProcessorTests
    {
        [Fact]
        public void PhotoFromTheDesktopProgramIsEnhancedBesideItsCopy()
        {
            ConfigManager.Init();
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "edit_" + Guid.NewGuid().ToString("N"))).FullName;
            var copy = Path.Combine(folder, "copy.jpg");
            File.WriteAllBytes(copy, MetaDataEditorTests.MakeJpeg(System.Drawing.Color.Sienna));
            string enhanced = null, original = null;
            // The test blocks on this event, set from the handler once both paths are stored,
            // rather than assuming the work is done when Process returns.
            var processed = new ManualResetEventSlim();
            var processor = new PhotoProcessor(ConfigConstant.enhancementServiceExecutablePath);
            processor.eventPhotoProcessed += (first, second, number) => { original = first; enhanced = second; processed.Set(); };
            try
            {
                processor.Process(new PhotoProcessor.PhotoScan { bitmapPath = copy, shouldAutoEnhance = true, saveOrig = true, isPhotoFromDesktopApp = true });
                Assert.True(processed.Wait(TimeSpan.FromSeconds(30)));
            }
            finally
            {
                // In finally so that the processor is released even when the wait times out and
                // the assert throws.
                processor.Dispose();
            }

            // The enhanced file takes the source name with "_a" before the extension, in the same
            // folder: copy.jpg becomes copy_a.jpg. The first path is expected to be empty for a
            // photo from the desktop program.
            Assert.Equal(Path.Combine(folder, "copy_a.jpg"), enhanced);
            Assert.True(File.Exists(enhanced));
            Assert.Empty(original);
            // The source is deleted just after the event is raised.
            Assert.True(SpinWait.SpinUntil(() => !File.Exists(copy), TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void FileNamesTellThePhotoKinds()
        {
            Assert.True(FileUtility.IsPhotoOriginal("/p/Trip_0001.jpg"));
            Assert.False(FileUtility.IsPhotoOriginal("/p/Trip_0001_a.jpg"));
            Assert.True(FileUtility.IsPhotoEnhanced("/p/Trip_0001_a.jpeg"));
            Assert.True(FileUtility.IsPhotoBackside("/p/Trip_0001_b.jpg"));
            Assert.False(FileUtility.IsPhotoBackside("/p/Trip_0001.jpg"));
            Assert.False(FileUtility.IsPhotoOriginal("/p/Trip_001.jpg"));
            Assert.False(FileUtility.IsPhotoOriginal("/p/Trip_0001.JPG"));
        }
    }
}
