/*
 * Forwards every viewer query and launch to the one implementation registered by Init, through
 * static methods that call its protected abstract counterparts. Each static call dereferences
 * _instance, so any call before Init throws NullReferenceException. Init also hooks scan
 * completion: a finished scan job that reports at least one path starts the viewer through the
 * parameterless LaunchPhotoViewer, so the platform implementation decides which viewer opens.
 */
using System;
using FastFotoCore.ScanJob;

namespace FastFotoCore
{
    public abstract class PhotoViewersConductor
    {
        private static PhotoViewersConductor _instance;

        public static void Init(PhotoViewersConductor implementation)
        {
            _instance = implementation;

            // A scan that produced no paths, for example one that was cancelled before any photo
            // was saved, leaves the viewer closed because the count check fails.
            ScanJob.ScanJob.scanJobDoneEvent += paths =>
            {
                if (0 < paths.Count)
                {
                    LaunchPhotoViewer();
                }
            };
        }

        protected abstract bool DoIsViewerInstalled(string viewerName);

        public static bool IsViewerInstalled(string viewerName)
        {
            return _instance.DoIsViewerInstalled(viewerName);
        }

        protected abstract void DoLaunchPhotoViewer();

        /// <summary>
        /// Launches whichever viewer the implementation treats as current; the overload taking a
        /// name asks for that particular viewer instead.
        /// </summary>
        public static void LaunchPhotoViewer()
        {
            _instance.DoLaunchPhotoViewer();
        }

        protected abstract void DoLaunchPhotoViewer(string photoViewerName);

        public static void LaunchPhotoViewer(string photoViewerName)
        {
            _instance.DoLaunchPhotoViewer(photoViewerName);
        }

        protected abstract void DoSetCurrentViewer(string viewerName);

        public static void SetCurrentViewer(string viewerName)
        {
            _instance.DoSetCurrentViewer(viewerName);
        }

        protected abstract string DoGetCurrentViewerName();

        public static string GetCurrentViewerName()
        {
            return _instance.DoGetCurrentViewerName();
        }

        protected abstract string DoGetDefaultViewerName();

        public static string GetDefaultViewerName()
        {
            return _instance.DoGetDefaultViewerName();
        }

    }
}
