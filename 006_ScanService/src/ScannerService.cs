using FastFotoCore;
using FastFotoCore.Config;
using FastFotoCore.ScanJob.Protocols;
using FastFotoCore.TransportClientServer;
using System;
using System.Drawing;
using System.IO;
using TWAINWorkingGroup;
using TWAINWorkingGroupToolkit;
using Log = FastFotoCore.Log;

namespace ScanService
{
    #region main service class

    /// <summary>
    /// Bridges the main app's TWAIN requests to the driver and reports scan progress back. One
    /// instance handles one connection. The state fields carry over between the requests of a
    /// scan job; the error and cancel flags are cleared when a job ends.
    /// </summary>
    public sealed class ScannerService
    {
        TWAINCSToolkit _toolkit;
        bool _isError;
        bool _cancelPending;
        int _photosScanned;

        private TransportClient _transportClient;

        #region service initialization

        /// <summary>
        /// The toolkit is created before the connection opens so that incoming requests always find
        /// it. Reading starts before the TWAIN thread runs, because RunTwainThread is the last step
        /// here.
        /// </summary>
        public void Init(int port)
        {
            CreateToolkit();

            _transportClient = new TransportClient();
            _transportClient.handleMessageDelegate += HandleMessage;
            _transportClient.onDisconnectDelegate += OnDisconnect;

            _transportClient.InitializeConnection(port);
            _transportClient.BeginReading("read thread");

            _toolkit.Twain().RunTwainThread();
        }

        /// <summary>
        /// Every reply reuses the incoming message number so the main app can match it to its
        /// request.
        /// </summary>
        private void HandleMessage(TransportMessage transportMessage)
        {
            object message = transportMessage.message;

            if (message is TwainRequest)
            {
                var response = SendDat((TwainRequest)message);
                _transportClient.SendMessageAsync(response, transportMessage.messageNumber);

                // The request is stored under its message number in the responses queue, alongside
                // any response awaited under that number.
                _transportClient.responsesQueue[transportMessage.messageNumber] = message;
            }
            else if (message is CancelScan)
            {
                HandleCancel((CancelScan)message);
            }
            else if (message is Ping)
            {
                Pong response = new Pong();
                _transportClient.SendMessageAsync(response, transportMessage.messageNumber);
            }
            else if (message is Pong)
            {
                // A Pong answers a Ping sent from this side, so it is stored under its message
                // number for the waiting sender to collect.
                _transportClient.responsesQueue[transportMessage.messageNumber] = message;
            }
            else
            {
                // Any other message type is rejected by throwing.
                throw new Exception(string.Format("can't handle message of type: {0}", message.GetType()));
            }
        }

        /// <summary>
        /// Losing the controlling process ends this process, even in the middle of a scan.
        /// </summary>
        private void OnDisconnect()
        {
            // scan service doesn't know what to do without the process controlling it
            Environment.Exit(0);
        }

        #endregion

        #region cancelling

        /// <summary>
        /// Cancelling only sets a flag. SendDat and ReportImage act on it at their next step, so a
        /// transfer already in progress is not interrupted.
        /// </summary>
        void HandleCancel(CancelScan message)
        {
            _cancelPending = true;
        }

        #endregion

        #region execution

        /// <summary>
        /// Forwards one TWAIN triplet to the driver and returns its status together with the
        /// updated memory reference and status strings.
        /// </summary>
        TwainResponse SendDat(TwainRequest request)
        {
            // A cancel that arrives before the source is enabled ends the job here: the session is
            // closed and ScanDone is sent. The returned response carries default dg, dat, msg and
            // status values.
            if (request.msg == TWAIN.MSG.ENABLEDS && _cancelPending)
            {
                _toolkit.StopSession();
                _toolkit.CloseDriver();
                var endMessage = new ScanDone();
                endMessage.scannedCount = _photosScanned;
                _transportClient.SendMessageAsync(endMessage);
                // The cancel has ended this job, so the next job on this connection starts clean.
                _cancelPending = false;
                return new TwainResponse();
            }

            var result = new TwainResponse();
            result.dat = request.dat;
            result.dg = request.dg;
            result.msg = request.msg;

            // Opening the source after a cancel is refused with CANCEL and never reaches the
            // driver. That ends the job, so the cancel is then cleared.
            if (request.msg == TWAIN.MSG.OPENDS && _cancelPending)
            {
                result.sts = TWAINCSToolkit.STS.CANCEL;
                _cancelPending = false;
                return result;
            }

            result.sts = _toolkit.Send(
                request.dg,
                request.dat,
                request.msg,
                ref request.sz_memRef,
                ref request.sz_status
            );

            // Capabilities can only be negotiated once the source is open, so this happens right
            // after a successful OPENDS. NegotiateCapabilities calls back into SendDat with
            // RESETALL, which does not trigger this branch again.
            if (request.msg == TWAIN.MSG.OPENDS && result.sts == TWAINCSToolkit.STS.SUCCESS)
            {
                NegotiateCapabilities();
            }
            // If enabling fails, no images will arrive to end the job through ReportImage. The
            // error is reported and the driver closed here instead, and the error flag is
            // cleared as ReportImage would, so the next job starts clean.
            if (request.msg == TWAIN.MSG.ENABLEDS && result.sts != TWAINCSToolkit.STS.SUCCESS)
            {
                HandleTwainError((TWAIN.STS)result.sts, "");
                _toolkit.StopSession();
                _toolkit.CloseDriver();
                _isError = false;
            }

            result.sz_memRef = request.sz_memRef;
            result.sz_status = request.sz_status;
            return result;
        }

        /// <summary>
        /// Toolkit callback for each transfer. A non-empty file with no pending cancel is a scanned
        /// photo. An empty file, or any file after a cancel, ends the job.
        /// </summary>
        TWAINCSToolkit.MSG ReportImage(string a_layout, string a_szDg, string a_szDat, string a_szMsg, TWAINCSToolkit.STS a_sts, Bitmap a_bitmap, string a_szFile, string a_szTwimageinfo, byte[] a_abImage, int a_iImageOffset)
        {
            Log.Debug("twain", "Got callback from twain with image: path: {0}: cancel pending: {1}, STS: {2}", a_szFile, _cancelPending, a_sts);

            if (!string.IsNullOrEmpty(a_szFile) && !_cancelPending)
            {
                // The last two comma-separated fields of the layout are the page and the frame.
                // For example, "...,3,1" gives page 3, frame 1. Fewer than two fields, or a
                // non-numeric field, throws here.
                var layoutSplit = a_layout.Split(',');
                int frameNumber = Int32.Parse(layoutSplit[layoutSplit.Length - 1]);
                int pageNumber = Int32.Parse(layoutSplit[layoutSplit.Length - 2]);

                // The count is the latest page number, not the number of frames received. Page 3
                // with two frames per page still reports 3.
                _photosScanned = pageNumber;
                var scanMessage = new ScanUpdate();
                scanMessage.pathToScannedFoto = a_szFile;
                scanMessage.frameNumber = frameNumber;
                scanMessage.pageNumber = pageNumber;
                _transportClient.SendMessageAsync(scanMessage);

                if (_cancelPending) return TWAINCSToolkit.MSG.RESET;
                else return TWAINCSToolkit.MSG.ENDXFER;
            }
            else
            {
                // A file delivered after a cancel is removed so it does not stay in the temp
                // folder.
                if (!string.IsNullOrEmpty(a_szFile))
                {
                    File.Delete(a_szFile);
                }

                _toolkit.CloseDriver();
                // After an error ScanDone is skipped, because ErrorMessage has already told the
                // main app how the job ended. A cancel still sends ScanDone, even if there was an
                // error.
                if (!_isError || _cancelPending)
                {
                    var endMessage = new ScanDone();
                    endMessage.scannedCount = _photosScanned;
                    _transportClient.SendMessageAsync(endMessage);
                }
                // The error and cancel flags are cleared so the next job starts clean.
                _isError = false;
                _cancelPending = false;

                return TWAINCSToolkit.MSG.RESET;
            }
        }

        #endregion

        #region Toolkit and capabilities set up

        void CreateToolkit()
        {

            TWAINWorkingGroup.Log.logger = (string message) => { Log.Debug("twain", message); };
            _toolkit = new TWAINCSToolkit(
                IntPtr.Zero,
                (string message) => { Log.Debug("twain", message); },
                ReportImage,
                (bool add) => { /* SetMessageFilter */ },
                "TWAIN Working Group", // ProductFamily
                "TWAIN Sharp",         // Manufacturer
                "TWAIN Sharp Test App",// ProductName
                2, // MajorNum
                1, // MinorNum,
                new string[] {
                   "DF_APP2",   // Supported Groups, comma-neutral
                   "DG_CONTROL",
                   "DG_IMAGE"
                },
                "USA",                 // Country
                "testing...",          // Info
                "ENGLISH_USA",         // Language
                1,                     // DefaultLanguage
                0,                     // DefaultCountry
                false,                 // lowerUiThread (don't need on server)
                true,                  // enableFeeder
                null,                  // RunInUiThreadDirect
                null                   // RunInUiThreadDirectParam
            );

            // Scanned files are written to the system temp folder. The main app receives their
            // paths in ScanUpdate.
            _toolkit.SetImagePath(Path.GetTempPath());
            // Driver errors go through HandleTwainError, which also sets the flag that ReportImage
            // checks.
            _toolkit.eventTwainError += HandleTwainError;
        }

        void HandleTwainError(TWAIN.STS errorCode, string message)
        {
            // This flag suppresses ScanDone at the end of the job.
            _isError = true;
            ErrorMessage errorMessage = new ErrorMessage();
            errorMessage.errorCode = errorCode;
            errorMessage.additionalInfo = message;
            _transportClient.SendMessageAsync(errorMessage);
        }

        /// <summary>
        /// The reset comes first so settings left over from an earlier session do not override the
        /// ones below.
        /// </summary>
        private void NegotiateCapabilities()
        {
            // Reset Required for Epson
            var reqReset = new TwainRequest();
            reqReset.dat = TWAIN.DAT.CAPABILITY;
            reqReset.dg = TWAIN.DG.CONTROL;
            reqReset.msg = TWAIN.MSG.RESETALL;
            SendDat(reqReset);

            //ICAP_XFERMECH
            TWAIN.TW_CAPABILITY inout = default(TWAIN.TW_CAPABILITY);
            string szStatus = "";

            // TWSX_MEMORY will function correctly with both saved to file _and_ saved to memory
            // This is a GET, so it only reads the transfer mechanism. The SET happens later in the
            // list.
            _toolkit.Twain().CsvToCapability(
                ref inout,
                ref szStatus,
                "ICAP_XFERMECH,TWON_ONEVALUE,TWTY_UINT16,1"
            );
            _toolkit.Twain().DatCapability(
                TWAIN.DG.CONTROL,
                TWAIN.MSG.GET,
                ref inout
            );

            // CAP_EP_DESKEWTYPE (TWSX_AUTO)
            SetCapability("CAP_EP_DESKEWTYPE,TWON_ONEVALUE,TWTY_UINT16,1");

            // setting to 0 fills white stripes (the EP225 ignores this)
            SetCapability("ICAP_EP_EDGEFILL,TWON_ONEVALUE,TWTY_BOOL,0");

            // CAP_EP_DESKEWRETURN - this is an output driver parameter, no
            // need to set it here

            // automatic edge detection
            SetCapability("ICAP_AUTOMATICBORDERDETECTION,TWON_ONEVALUE,TWTY_BOOL,0");
            // auto separated images
            SetCapability("ICAP_AUTOSIZE,TWON_ONEVALUE,TWTY_UINT16,1");

            // High resolution doubles the dpi. For example, 600 instead of 300 quadruples the
            // pixels per image.
            int dpi = ConfigManager.shouldScanInHighResolution ? 600 : 300;

            SetCapability("ICAP_XRESOLUTION,TWON_ONEVALUE,TWTY_FIX32," + dpi);
            SetCapability("ICAP_YRESOLUTION,TWON_ONEVALUE,TWTY_FIX32," + dpi);

            //ICAP_PIXELTYPE
            SetCapability("ICAP_PIXELTYPE,TWON_ONEVALUE,TWTY_UINT16,2");

            //ICAP_IMAGEFILEFORMAT
            SetCapability("ICAP_IMAGEFILEFORMAT,TWON_ONEVALUE,TWTY_UINT16,0");

            //ICAP_XFERMECH
            SetCapability("ICAP_XFERMECH,TWON_ONEVALUE,TWTY_UINT16,1");

            //ICAP_BITORDER
            SetCapability("ICAP_BITORDER,TWON_ONEVALUE,TWTY_UINT16,1");

            //ICAP_AUTOMATICDESKEW
            SetCapability("ICAP_AUTOMATICDESKEW,TWON_ONEVALUE,TWTY_BOOL,1");

            //ICAP_EP_COLORRESTORATION
            SetCapability("ICAP_EP_COLORRESTORATION,TWON_ONEVALUE,TWTY_BOOL,0");

            //ICAP_EP_COLORCORRECTION - value set to TOPS_EP_CC_AUTO
            SetCapability("ICAP_EP_COLORCORRECTION,TWON_ONEVALUE,TWTY_UINT16,0");

            //CAP_EP_SUPPRESSDEVICEERROR
            SetCapability("CAP_EP_SUPPRESSDEVICEERROR,TWON_ONEVALUE,TWTY_BOOL,1");

            // automatic image rotation - disabling since difficult to tell what is correct
            SetCapability("ICAP_AUTOMATICROTATE,TWON_ONEVALUE,TWTY_BOOL,0");

            // CAP_INDICATORS (scanner edge indicators)
            SetCapability("CAP_INDICATORS,TWON_ONEVALUE,TWTY_BOOL,0");

            // ICAP_EP_BLANKPAGESKIP - high quality = non sensitive, no quality = very sensitive
            SetCapability("ICAP_EP_BLANKPAGESKIP,TWON_ONEVALUE,TWTY_UINT16," + (ConfigManager.shouldScanPhotoBack ? (3 - (int)ConfigManager.blankPageRemovalScanSensitivity) : 0));

            // ICAP_EP_DOUBLEFEEDDETECTION - NB! not to be confused with
            // CAP_EP_DOUBLEFEEDDETECTION - the values are different! we use
            // TOPS_EP_DOUBLEFEED_LEVEL_MEDIUM
            SetCapability("ICAP_EP_DOUBLEFEEDDETECTION,TWON_ONEVALUE,TWTY_UINT16,2");

            // CAP_DUPLEXENABLED, enable double sided scanning (to detect photo back)
            if (ConfigManager.shouldScanPhotoBack)
            {
                SetCapability("CAP_DUPLEXENABLED,TWON_ONEVALUE,TWTY_BOOL,1");
            }
            else
            {
                SetCapability("CAP_DUPLEXENABLED,TWON_ONEVALUE,TWTY_BOOL,0");
            }

            if (ConfigManager.shouldReduceWhiteStreaks)
                SetCapability("ICAP_EP_VERTICALNOISEREDUCTION,TWON_ONEVALUE,TWTY_BOOL,1");
            else
                SetCapability("ICAP_EP_VERTICALNOISEREDUCTION,TWON_ONEVALUE,TWTY_BOOL,0");
        }

        /// <summary>
        /// The status from both calls is ignored. A capability the driver rejects is silently left
        /// at its current value.
        /// </summary>
        private void SetCapability(string value)
        {
            TWAIN.TW_CAPABILITY inout = default(TWAIN.TW_CAPABILITY);
            string szStatus = "";

            _toolkit.Twain().CsvToCapability(ref inout, ref szStatus, value);
            _toolkit.Twain().DatCapability(TWAIN.DG.CONTROL, TWAIN.MSG.SET, ref inout);
        }
        #endregion
    }
    #endregion
}
