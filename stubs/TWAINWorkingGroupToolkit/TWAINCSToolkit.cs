// Stand-in for the TWAIN Working Group's TWAINCSToolkit: only the types and members that
// FastFotoCore and ScanService call, written from those callers. Instead of a driver it drives
// the stand-in scanner device (ScannerDevice.cs).
using System;
using System.Drawing;
using TWAINWorkingGroup;

namespace TWAINWorkingGroupToolkit
{
    public class TWAINCSToolkit
    {
        /// <summary>
        /// The same numbers as TWAIN.STS, so the two convert by a cast.
        /// </summary>
        public enum STS
        {
            SUCCESS = TWAIN.STS.SUCCESS,
            FAILURE = TWAIN.STS.FAILURE,
            CANCEL = TWAIN.STS.CANCEL,
            ENDOFLIST = TWAIN.STS.ENDOFLIST,
            NODS = TWAIN.STS.NODS,
            MAXCONNECTIONS = TWAIN.STS.MAXCONNECTIONS,
            SEQERROR = TWAIN.STS.SEQERROR
        }

        /// <summary>
        /// What the application answers to a transfer: go on with the next page, or stop the batch.
        /// </summary>
        public enum MSG { ENDXFER, RESET }

        public delegate void WriteOutputDelegate(string message);
        public delegate MSG ReportImageDelegate(string a_szTag, string a_szDg, string a_szDat, string a_szMsg, STS a_sts, Bitmap a_bitmap, string a_szFile, string a_szTwimageinfo, byte[] a_abImage, int a_iImageOffset);
        public delegate void SetMessageFilterDelegate(bool a_blAdd);
        public delegate void RunInUiThreadDelegate(object a_object, Action a_action);

        public event Action<TWAIN.STS, string> eventTwainError = (sts, message) => { };

        private readonly TWAIN _twain = new TWAIN();
        private readonly WriteOutputDelegate _writeOutput;
        private readonly ReportImageDelegate _reportImage;
        private readonly ScannerDevice _device = new ScannerDevice();
        private string _imagePath;
        private bool _isOpen;

        public TWAINCSToolkit(IntPtr a_intptrHwnd, WriteOutputDelegate a_writeoutputdelegate, ReportImageDelegate a_reportimagedelegate, SetMessageFilterDelegate a_setmessagefilterdelegate,
            string a_szManufacturer, string a_szProductFamily, string a_szProductName, int a_u16ProtocolMajor, int a_u16ProtocolMinor, string[] a_aszSupportedGroups,
            string a_szTwcy, string a_szInfo, string a_szTwlg, int a_u16MajorNum, int a_u16MinorNum, bool a_blUseLegacyDSM, bool a_blUseCallbacks,
            RunInUiThreadDelegate a_runinuithreaddelegate, object a_objectRunInUiThread)
        {
            _writeOutput = a_writeoutputdelegate ?? (message => { });
            _reportImage = a_reportimagedelegate;
        }

        public TWAIN Twain()
        {
            return _twain;
        }

        public void SetImagePath(string a_szImagePath)
        {
            _imagePath = a_szImagePath;
        }

        /// <summary>
        /// Sends one triplet to the device. The identity list holds the one source the device
        /// offers; enabling the open source starts its batch on the TWAIN thread.
        /// </summary>
        public STS Send(TWAIN.DG a_dg, TWAIN.DAT a_dat, TWAIN.MSG a_msg, ref string a_szMemref, ref string a_szStatus)
        {
            _writeOutput($"Send {a_dg} {a_dat} {a_msg} {a_szMemref}");
            switch (a_msg)
            {
                case TWAIN.MSG.GETFIRST:
                    if (!_device.isConnected)
                        return STS.FAILURE;
                    a_szMemref = ScannerDevice.identity;
                    return STS.SUCCESS;
                case TWAIN.MSG.GETNEXT:
                    a_szMemref = "";
                    return STS.ENDOFLIST;
                case TWAIN.MSG.OPENDS:
                    if (!_device.isConnected || a_szMemref != ScannerDevice.identity)
                        return STS.NODS;
                    if (_isOpen)
                        return STS.MAXCONNECTIONS;
                    _isOpen = true;
                    return STS.SUCCESS;
                case TWAIN.MSG.RESETALL:
                    var all = new TWAIN.TW_CAPABILITY { name = "*" };
                    return (STS)_twain.DatCapability(a_dg, a_msg, ref all);
                case TWAIN.MSG.ENABLEDS:
                    if (!_isOpen)
                        return STS.SEQERROR;
                    _twain.RunInTwainThread(Transfer);
                    return STS.SUCCESS;
                default:
                    return STS.SEQERROR;
            }
        }

        /// <summary>
        /// Reports each page of the batch until the application answers RESET, then the end of the
        /// batch as a transfer with no file.
        /// </summary>
        private void Transfer()
        {
            foreach (var page in _device.Feed(_imagePath))
            {
                var layout = string.Format("0,0,{0},{1},{2},{3}", page.width, page.height, page.page, page.frame);
                if (_reportImage(layout, "DG_IMAGE", "DAT_IMAGEFILEXFER", "MSG_GET", STS.SUCCESS, null, page.file, "", null, 0) == MSG.RESET)
                    return;
            }
            _reportImage("0,0,0,0,0,0", "DG_IMAGE", "DAT_IMAGEFILEXFER", "MSG_GET", STS.SUCCESS, null, "", "", null, 0);
        }

        public void StopSession()
        {
            _isOpen = false;
        }

        public void CloseDriver()
        {
            _isOpen = false;
        }
    }
}
