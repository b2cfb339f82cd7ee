/*
 * Gives the Dropbox base environment its Windows paths: the roaming and local per-user application
 * data folders as config locations, and the client executable path under Program Files.
 */
using System;

namespace FastFotoWin.Model
{
    using System.IO;

    using FastFotoCore.Dropbox.Base;

    public class DropboxEnvironmentWin : DropboxEnvironment
    {
        protected override string[] _dropBoxConfigFolders
        {
            get
            {
                return
                    new string[]
                        {
                            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        };
            }
        }

        public override string pathToDropboxExe
        {
            get
            {
                // The executable path reuses _configDropboxParentFolder, so it resolves to
                // ProgramFiles\Dropbox\Client\Dropbox.exe; renaming that folder changes this path
                // too.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), this._configDropboxParentFolder, "Client", "Dropbox.exe");
            }
        }

        protected override string _configDropboxParentFolder
        {
            get
            {
                return "Dropbox";
            }
        }
    }
}
