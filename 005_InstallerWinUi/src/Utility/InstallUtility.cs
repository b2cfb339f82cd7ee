using System;
using System.IO;
using IWshRuntimeLibrary;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using InstallerWinUi.Model;
using InstallerWinUi.View;

namespace InstallerWinUi.Utility
{
    /// <summary>
    /// Class that holds method related to installation process.
    /// </summary>
    class InstallUtility
    {
        /// <summary>
        /// Create Fastfoto Shortcut from Installer
        /// </summary>
        /// <param name="targetName">
        /// Name of the target, relative to Program Files </param>
        /// <param name="currentLanguage">
        ///Current language </param>
        public static void CreateShortcut(string targetName, string currentLanguage)
        {
            // The shortcut goes directly under the all-users application data folder, not a Start
            // menu or desktop folder.
            string shortcutLocation = GetPathToFastFotoLnk();
            string targetFilePath = GetPathToFastFotoExe(targetName);

            // An existing shortcut is removed first so the new one starts without properties left
            // from an earlier save.
            if (System.IO.File.Exists(shortcutLocation))
            {
                System.IO.File.Delete(shortcutLocation);
            }

            var shell = new WshShell();
            IWshShortcut link = (IWshShortcut)shell.CreateShortcut(shortcutLocation);
            link.IconLocation = targetFilePath;
            link.TargetPath = targetFilePath;
            // The language is appended with no separator, so "French" gives the argument
            // "/LFrench"; an empty language gives just "/L".
            link.Arguments = "/L" + currentLanguage;

            link.Save();
        }

        /// <summary>
        /// Gets whether the current install contains
        /// the language option.
        /// </summary>
        /// <returns>
        /// Whether the current install contains
        /// the language option.
        /// </returns>
        /// <param name="commandLineArgs">
        /// Command line arguments which we obtain from IBootstrapperApplication
        /// </param>
        public static bool ContainsLanguageOption(string[] commandLineArgs)
        {
            // A null array throws here; an empty array returns false.
            foreach (string item in commandLineArgs)
            {
                // This is a substring test, so any argument containing "/L" anywhere counts, and
                // the match is case-sensitive.
                if (item.Contains("/L"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Path to FastFoto shortcut.
        /// </summary>
        /// <returns>
        /// Path to FastFoto shortcut
        /// </returns>
        public static string GetPathToFastFotoLnk()
        {
            // The folder is machine-wide, so writing or deleting here usually needs elevated
            // rights.
            var allUsersDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return allUsersDataPath + @"\FastFoto.lnk";
        }

        /// <summary>
        /// Path to FastFoto executable
        /// </summary>
        /// <returns>
        /// Path to FastFoto executable
        /// </returns>
        public static string GetPathToFastFotoExe(string targetName)
        {
            var programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // Path.Combine returns targetName unchanged if it is already an absolute path.
            return Path.Combine(programFilesPath, targetName);
        }

        /// <summary>
        /// Invokes shutdown
        /// </summary>
        /// <param name="bootstrapperDispatcher">
        /// We send Dispatcher in BootstapperApplication class form our instance</param>
        /// <param name="fastFotoPackageState">
        /// It's PackageState, which we obtain from IBootstrapperApplication
        /// </param>
        /// <param name="display">
        /// is the display mode of the Command, which we obtain from IBootstrapperApplication, from parameter
        /// MBA_CommandLine
        /// </param>
        public static void InvokeShutdown(Dispatcher bootstrapperDispatcher, PackageState fastFotoPackageState, Display display)
        {
            // Only a superseded or obsolete package stops the application; every other state
            // returns without doing anything.
            if (fastFotoPackageState == PackageState.Superseded || fastFotoPackageState == PackageState.Obsolete)
            {
                // In a silent run the dialog is skipped so nothing waits for user input, but
                // shutdown still happens.
                if (display != Display.None)
                {
                    WindowMessageDialog.ShowMessageDialog
                    (LocalizationManager.GetLocalizedString("new_version_installed"), WindowMessageDialog.Buttons.Ok);
                }
                bootstrapperDispatcher.InvokeShutdown();
            }
        }

        /// <summary>
        /// Gets Action from package state and command
        /// </summary>
        /// <param name="state">
        /// It's PackageState, which we obtain from IBootstrapperApplication
        /// </param>
        /// <param name="display">
        /// is the display mode of the Command, which we obtain from IBootstrapperApplication, from parameter
        /// MBA_CommandLine
        /// </param>
        public static LaunchAction CurrentAction(PackageState state, Display display)
        {
            // States other than Absent and Present, including Superseded and Obsolete, give
            // Unknown, so callers must handle it.
            switch (state)
            {
                case PackageState.Absent:
                    return LaunchAction.Install;
                case PackageState.Present:
                    {
                        // a silent run repairs the existing installation, otherwise uninstall is offered
                        if (display == Display.None)
                        {
                            return LaunchAction.Repair;
                        }
                        return LaunchAction.Uninstall;
                    }
                default:
                    return LaunchAction.Unknown;
            }
        }

        /// <summary>
        /// Kill Fastfoto process and delete userdata folder 
        /// </summary>
        /// <param name="bootstrapper"> for log </param>
        public static void DeleteAppData(BootstrapperApplication bootstrapper)
        {
            // Both processes are killed and awaited before the folder is deleted, so open files do
            // not block the deletion.
            foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcessesByName("MivolixReg"))
            {
                // Kill throws if a process has already exited or access is denied, and that
                // exception is not caught here.
                p.Kill();
                p.WaitForExit();
            }
            foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcessesByName("FastFoto"))
            {
                p.Kill();
                p.WaitForExit();
            }

            var userDataFolderPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "Mivolix",
                        "FastFoto");            
            if (Directory.Exists(userDataFolderPath))
            {
                try
                {
                    // The delete is recursive; a failure is only logged, so removal continues with
                    // the user data partly left behind.
                    Directory.Delete(userDataFolderPath, true);
                }
                catch (Exception e)
                {
                    bootstrapper.Engine.Log(LogLevel.Error, e.Message);
                }
            }
        }
    }
}
