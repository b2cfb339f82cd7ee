/*
 * Provides file-system helpers. Writability is probed by actually creating a folder or opening a
 * file, and free space is read for the drive holding the system directory. Images are listed
 * recursively by extension, and photo variants are recognised by a filename suffix. The probes
 * catch their exceptions and report failure as false.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using FastFotoCore.Config;

namespace FastFotoCore.Utils
{
    public static class FileUtility
    {
        private static object _lockedObjectForFolderAccessCheck = new object();

        public static bool IsDirectoryWritable(string path)
        {
            bool result = false;
            // Serialized because every check creates and deletes a folder named "temp" under the
            // path, so concurrent checks of one path would remove each other's folder.
            lock (_lockedObjectForFolderAccessCheck)
            {
                try
                {
                    var pathRoot = new DirectoryInfo(path).Root;
                    if (pathRoot.Exists)
                    {
                        string testDirectory = Path.Combine(path, "temp");
                        String immediateSubdirectory = testDirectory;
                        // Climbs to the highest missing level so that cleanup removes everything
                        // CreateDirectory adds. Example: for D:\a\b where only D:\a exists, the
                        // loop stops at D:\a\b, creates D:\a\b\temp, then deletes D:\a\b with its
                        // contents.
                        while (!Directory.Exists(Path.GetDirectoryName(immediateSubdirectory)))
                        {
                            immediateSubdirectory = Path.GetDirectoryName(immediateSubdirectory);
                        }
                        Directory.CreateDirectory(testDirectory);
                        // recursively delete immediate subdirectory.
                        Directory.Delete(immediateSubdirectory, true);
                        result = true;
                    }
                }
                catch (UnauthorizedAccessException e)
                {
                    Log.Debug("directory_access_validation", "Directory {0} is not writable. Error: {1}", path, e.Message);
                }
                catch (Exception e)
                {
                    Log.Debug("directory_access_validation", "Unhandled exception: {0}", e.Message);
                }
            }
            return result;
        }

        public static bool IsFileWritable(string path)
        {
            bool result = false;
            try
            {
                // FileMode.Open fails on a missing file, so a nonexistent path reports false.
                // FileShare.ReadWrite lets the probe succeed while other handles that allow
                // sharing are open.
                using (var stream = File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite)) {
                    result = true;
                }
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Debug("file_access_validation", "File {0} is not writable. Error: {1}", path, e.Message);
            }
            catch (Exception e)
            {
                Log.Debug("file_access_validation", "File {0} is not writable. Error: {1}", path, e.Message);
            }
            return result;
        }

        public static bool IsEnoughSpaceOnSystemDisk()
        {
            // The comparison is strict, so free space exactly equal to the minimum is not enough.
            return GetAvailableFreeSpaceOnSystemDisk() > ConfigConstant.minFreeDriveSpaceRequired;
        }

        public static long GetAvailableFreeSpaceOnSystemDisk()
        {
            long availableFreeSpace = 0;
            // The root of the system directory, for example C:\, is matched against each drive's
            // name. If no drive matches, 0 is returned.
            var systemDrive = new DirectoryInfo(Environment.SystemDirectory).Root;
            var driveInfos = DriveInfo.GetDrives();
            var driveName = systemDrive.Name;
            foreach (var driveInfo in driveInfos)
            {
                if (driveInfo.Name.Equals(driveName))
                {
                    availableFreeSpace = driveInfo.AvailableFreeSpace;
                }
            }
            return availableFreeSpace;
        }

        public static int GetImagesCountInFolder(string folderPath)
        {
            return GetAllImagesInFolder(folderPath).Count();
        }

        public static IEnumerable<string> GetAllImagesInFolder(string folderPath)
        {
            // Searches every subfolder. Extensions are lowercased before the lookup, so photo.JPG
            // is checked as .jpg; the results are produced lazily as the caller enumerates them.
            return Directory.EnumerateFiles(folderPath, "*.*", SearchOption.AllDirectories)
                .Where(xFileName => ConfigConstant.supportedExtensions.Contains(Path.GetExtension(xFileName).ToLower()));
        }

        public static bool IsPhotoOriginal(string pathToPhoto)
        {
            return DoesPhotoHavePostfix(pathToPhoto, ConfigConstant.postfixPhotoOriginal);
        }

        public static bool IsPhotoEnhanced(string pathToPhoto)
        {
            return DoesPhotoHavePostfix(pathToPhoto, ConfigConstant.postfixPhotoEnhanced);
        }

        public static bool IsPhotoBackside(string pathToPhoto)
        {
            return DoesPhotoHavePostfix(pathToPhoto, ConfigConstant.postfixPhotoBackside);
        }

        private static bool DoesPhotoHavePostfix(string pathToPhoto, string postfix)
        {
            // The postfix is inserted into the pattern as-is, and the doubled braces produce a
            // literal {4,}. A match needs at least four digits right before the postfix and a
            // lowercase .jpg or .jpeg ending. Example: scan_0001 plus the postfix plus .jpg
            // matches, but scan_001 (three digits) or an .JPG ending does not.
            var regex = new Regex($@"_?\d{{4,}}{postfix}\.jpe?g$", RegexOptions.RightToLeft);
            return regex.Match(pathToPhoto).Success;
        }
    }
}
