/*
 * Base class that locates the local Dropbox installation and synced folder; subclasses supply the
 * executable path, the candidate configuration folders and the subfolder holding info.json.
 * isAccountLinked searches those folders and remembers the matching info.json path, and
 * pathToDropboxFolder calls it first before reading the folder path from that JSON.
 */
namespace FastFotoCore.Dropbox.Base
{
    using System;
    using System.IO;

    using Newtonsoft.Json.Linq;

    public abstract class DropboxEnvironment
    {
        private string _configPath;

        private const string _configName = "info.json";

        public bool isDropboxInstalled
        {
            // A file or a directory at the path both count, so a subclass may return a folder.
            get { return File.Exists(this.pathToDropboxExe) || Directory.Exists(this.pathToDropboxExe); }
        }

        public bool isAccountLinked
        {
            get
            {
                bool isFound = false;

                // Every folder is checked without stopping at the first hit, so when several hold
                // info.json the last one found sets _configPath.
                foreach (var dropBoxConfigFolder in this._dropBoxConfigFolders)
                {
                    string path = System.IO.Path.Combine(dropBoxConfigFolder, this._configDropboxParentFolder, _configName);

                    if (File.Exists(path))
                    {
                        isFound = true;
                        this._configPath = path;
                    }
                }

                return isFound;
            }
        }

        public string pathToDropboxFolder
        {
            get
            {
                string path = string.Empty;

                if (this.isAccountLinked)
                {
                    try
                    {
                        // Reads personal.path; bad JSON or a missing "personal" entry throws, is
                        // logged, and leaves the empty string as the result.
                        path = JObject.Parse(File.ReadAllText(this._configPath)).GetValue("personal").Value<string>("path");
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception, "Cant parce dropbox folder");
                    }
                }

                return path;
            }
        }

        public abstract string pathToDropboxExe { get; }

        protected abstract string[] _dropBoxConfigFolders { get; }

        protected abstract string _configDropboxParentFolder { get; }
    }
}
