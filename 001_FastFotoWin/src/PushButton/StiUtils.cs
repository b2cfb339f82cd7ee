/*
 * Creates the Still Image COM object through sti.dll and asks it for this process's launch
 * information. A success code from that query marks a push-button launch. The interface is
 * declared by hand, and the methods before GetSTILaunchInformation are there only to keep its slot
 * position.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using FastFotoCore;

namespace FastFotoWin.PushButton
{
    /// <summary>
    /// Asks the Still Image service whether it launched this program for a scanner event, i.e.
    /// whether the scanner's button was pressed.
    /// </summary>
    public static class StiUtils
    {
        private const uint STI_VERSION = 0x00000002;

        /// <summary>
        /// COM calls go by slot, in declaration order after IUnknown. Removing or reordering any
        /// method would shift the slot that GetSTILaunchInformation calls.
        /// </summary>
        [ComImport, Guid("641BD880-2DC8-11D0-90EA-00AA0060F86C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IStillImageW
        {
            /// <summary>
            /// PreserveSig makes each method return its HRESULT instead of throwing, which is why
            /// callers test for a value of 0 or above.
            /// </summary>
            [PreserveSig] int Initialize(IntPtr hinst, uint dwVersion);
            [PreserveSig] int GetDeviceList(uint dwType, uint dwFlags, out uint pdwItemsReturned, out IntPtr ppBuffer);
            [PreserveSig] int GetDeviceInfo([MarshalAs(UnmanagedType.LPWStr)] string pwszDeviceName, out IntPtr ppBuffer);
            [PreserveSig] int CreateDevice([MarshalAs(UnmanagedType.LPWStr)] string pwszDeviceName, uint dwMode, out IntPtr pDevice, IntPtr punkOuter);
            [PreserveSig] int GetDeviceValue(IntPtr pwszDeviceName, IntPtr pValueName, IntPtr pType, IntPtr pData, IntPtr cbData);
            [PreserveSig] int SetDeviceValue(IntPtr pwszDeviceName, IntPtr pValueName, uint type, IntPtr pData, uint cbData);
            [PreserveSig] int GetSTILaunchInformation([MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszDeviceName, out uint pdwEventCode, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszEventName);
        }

        [DllImport("sti.dll", EntryPoint = "StiCreateInstanceW")]
        private static extern int StiCreateInstance(IntPtr hinst, uint dwVer, out IStillImageW ppSti, IntPtr punkOuter);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        /// <summary>
        /// A push-button launch when the service has launch information for this process; a
        /// normal launch otherwise, and wherever the Still Image API is missing.
        /// </summary>
        public static DoubleLaunchParam CheckLaunch()
        {
            var result = new DoubleLaunchParam();
            try
            {
                IStillImageW stillImage;
                // An HRESULT of 0 or above means success. GetModuleHandle(null) gives this
                // program's own module handle.
                if (StiCreateInstance(GetModuleHandle(null), STI_VERSION, out stillImage, IntPtr.Zero) >= 0 && stillImage != null)
                {
                    // Buffers of 256 characters for the device and event names, which are received
                    // but not read.
                    var deviceName = new StringBuilder(256);
                    var eventName = new StringBuilder(256);
                    uint eventCode;
                    result.isPushButtonLaunch = stillImage.GetSTILaunchInformation(deviceName, out eventCode, eventName) >= 0;
                    // Releases the COM object right after the single query instead of leaving it
                    // to the garbage collector.
                    Marshal.ReleaseComObject(stillImage);
                }
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is COMException || e is InvalidCastException)
            {
                // A missing sti.dll or a failed COM call falls through with the default result, a
                // normal launch.
                Log.Debug("push_button", "Still Image launch information is not available: {0}", e.Message);
            }
            return result;
        }
    }
}
