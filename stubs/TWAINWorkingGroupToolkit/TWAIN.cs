// Stand-in for the TWAIN Working Group's TWAIN class: only the types and members that FastFotoCore
// and ScanService call, written from those callers; the numbers are this stand-in's own. It
// talks to the stand-in scanner device (ScannerDevice.cs) instead of a driver.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace TWAINWorkingGroup
{
    public static class Log
    {
        public delegate void LoggerDelegate(string message);

        public static LoggerDelegate logger = message => { };
    }

    public partial class TWAIN
    {
        /// <summary>
        /// Return and condition codes, the ones the callers and this stand-in use. Codes from 100
        /// up are the device's conditions, reported through the toolkit's error event.
        /// </summary>
        public enum STS
        {
            SUCCESS = 0,
            FAILURE = 1,
            CANCEL = 3,
            ENDOFLIST = 7,
            BUMMER = 101,
            NODS = 103,
            MAXCONNECTIONS = 104,
            BADVALUE = 108,
            SEQERROR = 109,
            BUSY = 128
        }

        public enum DG { CONTROL = 1, IMAGE = 2 }

        public enum DAT { CAPABILITY = 1, IDENTITY = 3, USERINTERFACE = 9 }

        public enum MSG { GET = 1, SET = 6, RESETALL = 0x0A01, GETFIRST = 4, GETNEXT = 5, OPENDS = 0x0401, ENABLEDS = 0x0502 }

        /// <summary>
        /// One capability as "NAME,CONTAINER,TYPE,VALUE", the form the callers write.
        /// </summary>
        public struct TW_CAPABILITY
        {
            public string name;
            public string container;
            public string type;
            public string value;
        }

        private readonly BlockingCollection<Action> _twainThreadWork = new BlockingCollection<Action>();
        internal readonly Dictionary<string, string> capabilities = new Dictionary<string, string>();

        /// <summary>
        /// The TWAIN thread: runs the work handed to it (the device's transfers) until the process
        /// ends.
        /// </summary>
        public void RunTwainThread()
        {
            foreach (var work in _twainThreadWork.GetConsumingEnumerable())
            {
                work();
            }
        }

        internal void RunInTwainThread(Action work)
        {
            _twainThreadWork.Add(work);
        }

        public bool CsvToCapability(ref TW_CAPABILITY a_twcapability, ref string a_szSetting, string a_szValue)
        {
            var fields = a_szValue.Split(',');
            if (fields.Length < 4)
            {
                a_szSetting = "bad capability: " + a_szValue;
                return false;
            }
            a_twcapability = new TW_CAPABILITY { name = fields[0], container = fields[1], type = fields[2], value = string.Join(",", fields, 3, fields.Length - 3) };
            return true;
        }

        public STS DatCapability(DG a_dg, MSG a_msg, ref TW_CAPABILITY a_twcapability)
        {
            if (string.IsNullOrEmpty(a_twcapability.name))
                return STS.BADVALUE;

            lock (capabilities)
            {
                switch (a_msg)
                {
                    case MSG.SET:
                        capabilities[a_twcapability.name] = a_twcapability.value;
                        return STS.SUCCESS;
                    case MSG.GET:
                        string value;
                        if (!capabilities.TryGetValue(a_twcapability.name, out value))
                            return STS.FAILURE;
                        a_twcapability.value = value;
                        return STS.SUCCESS;
                    case MSG.RESETALL:
                        capabilities.Clear();
                        return STS.SUCCESS;
                    default:
                        return STS.SEQERROR;
                }
            }
        }
    }
}
