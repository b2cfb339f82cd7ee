// Stand-in for the TWAIN Working Group's TWAIN class: only the types and members that FastFotoCore
// and ScanService call. Written from those callers; the numbers are this stand-in's own.
namespace TWAINWorkingGroup
{
    public partial class TWAIN
    {
        /// <summary>
        /// Return and condition codes. Codes past CONDITION are the device's conditions, reported
        /// through the toolkit's error event.
        /// </summary>
        public enum STS
        {
            SUCCESS = 0,
            FAILURE = 1,
            CHECKSTATUS = 2,
            CANCEL = 3,
            XFERDONE = 6,
            ENDOFLIST = 7,
            CONDITION = 100,
            BUMMER = CONDITION + 1,
            LOWMEMORY = CONDITION + 2,
            NODS = CONDITION + 3,
            MAXCONNECTIONS = CONDITION + 4,
            OPERATIONERROR = CONDITION + 5,
            BADVALUE = CONDITION + 8,
            SEQERROR = CONDITION + 9,
            PAPERJAM = CONDITION + 20,
            PAPERDOUBLEFEED = CONDITION + 21,
            CHECKDEVICEONLINE = CONDITION + 23,
            BUSY = CONDITION + 28,
            NOMEDIA = CONDITION + 31
        }

        public enum DG { CONTROL = 1, IMAGE = 2 }

        public enum DAT { CAPABILITY = 1, IDENTITY = 3, USERINTERFACE = 9 }

        public enum MSG { GET = 1, SET = 6, RESETALL = 0x0A01, GETFIRST = 4, GETNEXT = 5, OPENDS = 0x0401, ENABLEDS = 0x0502 }
    }
}
