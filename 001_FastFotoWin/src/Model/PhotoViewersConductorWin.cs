/*
 * Supplies the core's viewer conductor with two viewers known by name: the program's own main
 * window and Windows Explorer. The choice is stored in ConfigManager, and the conductor opens the
 * chosen viewer. Any stored name other than the Explorer one opens the main window.
 */
using System.Diagnostics;
using FastFotoCore;
using FastFotoCore.Config;
using FastFotoCore.Ui;

namespace FastFotoWin.Model
{
    /// <summary>
    /// Where finished scans are shown: the program's own main window (the default), or the photo
    /// folder in the Windows file explorer.
    /// </summary>
    public class PhotoViewersConductorWin : PhotoViewersConductor
    {
        private const string _fastFotoViewer = "FastFoto";
        private const string _explorerViewer = "Explorer";

        protected override bool DoIsViewerInstalled(string viewerName)
        {
            // Answers by name alone; nothing on the system is checked.
            return viewerName == _fastFotoViewer || viewerName == _explorerViewer;
        }

        protected override void DoLaunchPhotoViewer()
        {
            DoLaunchPhotoViewer(DoGetCurrentViewerName());
        }

        protected override void DoLaunchPhotoViewer(string photoViewerName)
        {
            // Starts the save folder's path as a process, so that it shows in Explorer.
            if (photoViewerName == _explorerViewer)
                Process.Start(ConfigManager.rootPathToSavePhoto);
            else
                UiManager.instance.ShowWindow(UiWindowName.windowMain);
        }

        protected override void DoSetCurrentViewer(string viewerName)
        {
            ConfigManager.currentPhotoViewer = viewerName;
        }

        protected override string DoGetCurrentViewerName()
        {
            return ConfigManager.currentPhotoViewer;
        }

        protected override string DoGetDefaultViewerName()
        {
            return _fastFotoViewer;
        }
    }
}
