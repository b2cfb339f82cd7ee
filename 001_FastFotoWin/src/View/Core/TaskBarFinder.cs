/*
 * Reports which screen edge the taskbar is on and its rectangle. GetFirstTaskBar sends
 * ABM_GETTASKBARPOS with an APPBARDATA whose size field is set, then maps the returned edge and
 * bounds into TaskBarInfo. A failed call gives Unknown with a rectangle of zeros.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace FastFotoWin.View.Core
{
    public enum TaskBarLocation
    {
        /// <summary>
        /// Used when the shell gives no answer or an edge outside the four known ones.
        /// </summary>
        Unknown,
        Bottom,
        Left,
        Top,
        Right
    }

    public struct TaskBarInfo
    {
        public TaskBarLocation taskBarLocation;
        public Rect taskBarRectangle;
    }

    /// <summary>
    /// Finds the Windows taskbar through the shell's app bar messages.
    /// </summary>
    public static class TaskBarFinder
    {
        private const int ABM_GETTASKBARPOS = 5;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            /// <summary>
            /// The Rect below is built from these raw values without any DPI scaling.
            /// </summary>
            public int left, top, right, bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public uint uCallbackMessage;
            public uint uEdge;
            public RECT rc;
            public IntPtr lParam;
        }

        [DllImport("shell32.dll")]
        private static extern IntPtr SHAppBarMessage(int dwMessage, ref APPBARDATA pData);

        public static TaskBarInfo GetFirstTaskBar()
        {
            // cbSize has to hold the structure's size for the shell to accept the call.
            var data = new APPBARDATA { cbSize = Marshal.SizeOf(typeof(APPBARDATA)) };
            if (SHAppBarMessage(ABM_GETTASKBARPOS, ref data) == IntPtr.Zero)
                return new TaskBarInfo { taskBarLocation = TaskBarLocation.Unknown };

            // uEdge: 0 left, 1 top, 2 right, 3 bottom.
            var locations = new[] { TaskBarLocation.Left, TaskBarLocation.Top, TaskBarLocation.Right, TaskBarLocation.Bottom };
            // Right and bottom are turned into width and height by subtraction; for example, left
            // 0 and right 1920 give width 1920.
            return new TaskBarInfo
            {
                taskBarLocation = data.uEdge < locations.Length ? locations[data.uEdge] : TaskBarLocation.Unknown,
                taskBarRectangle = new Rect(data.rc.left, data.rc.top, data.rc.right - data.rc.left, data.rc.bottom - data.rc.top)
            };
        }
    }
}
