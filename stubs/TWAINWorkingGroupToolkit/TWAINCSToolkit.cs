// Stand-in for the TWAIN Working Group's TWAINCSToolkit: only the types and members that
// FastFotoCore and ScanService call, written from those callers.
using TWAINWorkingGroup;

namespace TWAINWorkingGroupToolkit
{
    public partial class TWAINCSToolkit
    {
        /// <summary>
        /// The same numbers as TWAIN.STS, so the two convert by a cast.
        /// </summary>
        public enum STS
        {
            SUCCESS = TWAIN.STS.SUCCESS,
            FAILURE = TWAIN.STS.FAILURE,
            CHECKSTATUS = TWAIN.STS.CHECKSTATUS,
            CANCEL = TWAIN.STS.CANCEL,
            XFERDONE = TWAIN.STS.XFERDONE,
            ENDOFLIST = TWAIN.STS.ENDOFLIST,
            BUMMER = TWAIN.STS.BUMMER,
            NODS = TWAIN.STS.NODS,
            MAXCONNECTIONS = TWAIN.STS.MAXCONNECTIONS,
            SEQERROR = TWAIN.STS.SEQERROR,
            BUSY = TWAIN.STS.BUSY
        }
    }
}
