/*
 * Drives the Dropbox setup dialogs and holds the list of photo files to copy. StartConfigurate
 * checks the environment and either shows an error view, launches Dropbox so the user can link an
 * account, or opens the choice view; the first two report setup as failed at once.
 * CheckPreviouslyScannedFoto gathers existing photos under the save root and either offers to copy
 * them or finishes setup as successful. ConfigurationComplete stores the outcome in ConfigManager
 * and raises eventDropboxConfigurate, and DropboxManager replaces the file list through
 * SetManuallyCopyingFiles before each copy.
 */
namespace FastFotoCore.Dropbox
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    using FastFotoCore.Config;
    using FastFotoCore.Ui;

    public class DropboxConfigurator
    {
        private List<string> _fileList;

        public List<string> fileList
        {
            get { return this._fileList; }
        }

        public bool isCancelConfiguration { get; set; }

        public event Action eventDropboxConfigurate = () => { };

        public void StartConfigurate()
        {
            if (!DropboxManager.dropboxEnvironment.isDropboxInstalled)
            {
                UiManager.instance.ShowView(UiViewName.viewDropboxCantDetect, UiWindowName.windowDropbox);
                UiManager.instance.ShowWindow(UiWindowName.windowDropbox, UiManager.instance.GetWindow(UiWindowName.windowMain));
                this.ConfigurationComplete(false);
            }
            else if (!DropboxManager.dropboxEnvironment.isAccountLinked)
            {
                // Starting the Dropbox program lets the user sign in, but setup is reported as
                // failed here whatever the user does next.
                Process.Start(DropboxManager.dropboxEnvironment.pathToDropboxExe);
                this.ConfigurationComplete(false);
            }
            else
            {
                UiManager.instance.ShowView(UiViewName.viewDropboxWhatFotoCopy, UiWindowName.windowDropbox, true);
                UiManager.instance.ShowWindow(UiWindowName.windowDropbox, UiManager.instance.GetWindow(UiWindowName.windowMain));
            }
        }

        public void HideDropboxWindow()
        {
            UiManager.instance.HideWindow(UiWindowName.windowDropbox);
        }

        public void CheckPreviouslyScannedFoto()
        {
            this._fileList = new List<string>();

            if (Directory.Exists(ConfigManager.rootPathToSavePhoto))
            {
                this.SearchFileInFolder(ConfigManager.rootPathToSavePhoto);
            }

            // Only the first file is tested against the Dropbox folder. If that folder can't be
            // read, pathToDropboxFolder is empty and Contains("") is true, so the copy view is
            // skipped and setup completes as successful.
            if (ConfigManager.shouldImportAutomaticallyDropbox && this._fileList.Count > 0 &&
                !this._fileList[0].Contains(DropboxManager.dropboxEnvironment.pathToDropboxFolder))
            {
                UiManager.instance.ShowView(UiViewName.viewDropboxCopyFoto, UiWindowName.windowDropbox);
            }
            else
            {
                UiManager.instance.HideWindow(UiWindowName.windowDropbox);
                this.ConfigurationComplete(true);
            }
        }

        public void ConfigurationComplete(bool isSuccess)
        {
            ConfigManager.isDropboxConfigured = isSuccess;

            if (this.eventDropboxConfigurate != null)
            {
                this.eventDropboxConfigurate();
            }
        }

        public void SetManuallyCopyingFiles(IEnumerable<string> files)
        {
            this._fileList = new List<string>(files);
        }
        
        #region Private Methods

        /// <summary>
        /// Walks every subfolder and keeps files whose lowercased extension is in
        /// supportedExtensions; matches are appended to _fileList, so the list has to be reset
        /// beforehand.
        /// </summary>
        private void SearchFileInFolder(string path)
        {
            foreach (var file in Directory.EnumerateFiles(path, "*.*", SearchOption.AllDirectories).Where(s => ConfigConstant.supportedExtensions.Contains(Path.GetExtension(s).ToLower())))
            {
                this._fileList.Add(file);
            }
        }

        #endregion
    }
}
