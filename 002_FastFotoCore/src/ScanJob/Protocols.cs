/*
 * Message types a scan job exchanges. Each is marked Serializable so .NET serialization can handle
 * it, and each is sent inside a TransportMessage that adds a message number. The TWAIN request and
 * response carry the data group, data argument type and message triplet, plus a memory reference
 * and status as strings; the response adds a toolkit status code. Ping, Pong and CancelScan have
 * no fields, so the type alone is the message.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Serialization;
using TWAINWorkingGroup;
using TWAINWorkingGroupToolkit;

namespace FastFotoCore.ScanJob
{
    namespace Protocols
    {
        [Serializable()]
        public struct ErrorMessage
        {
            public TWAINWorkingGroup.TWAIN.STS errorCode;
            public string additionalInfo;
        };

        [Serializable()]
        public struct ScanDone
        {
            /// <summary>
            /// Number of photos the finished scan produced.
            /// </summary>
            public int scannedCount;
        };

        [Serializable()]
        public struct ScanUpdate
        {
            /// <summary>
            /// Path of the image just scanned, with its page and frame numbers.
            /// </summary>
            public string pathToScannedFoto;
            public int pageNumber;
            public int frameNumber;
        };

        [Serializable()]
        public struct TwainRequest
        {
            public TWAIN.DG dg;
            public TWAIN.DAT dat;
            public TWAIN.MSG msg;
            public string sz_memRef;
            public string sz_status;
        };

        [Serializable()]
        public struct TwainResponse
        {
            public TWAIN.DG dg;
            public TWAIN.DAT dat;
            public TWAIN.MSG msg;
            public TWAINCSToolkit.STS sts;
            public string sz_memRef;
            public string sz_status;
        };

        [Serializable()]
        public struct Ping { };

        [Serializable()]
        public struct Pong { };

        [Serializable()]
        public struct CancelScan { };

        [Serializable()]
        public struct TransportMessage
        {
            public int messageNumber;
            public Object message;

            /// <summary>
            /// Rejects a payload whose runtime type is not marked serializable, so a bad message
            /// fails here at construction. A null payload is allowed.
            /// </summary>
            public TransportMessage(Object message, int messageNumber)
            {
                if (message != null && !message.GetType().IsSerializable)
                {
                    throw new SerializationException(String.Format("message type \"{0}\" must be serializable", message.GetType()));
                }

                this.message = message;
                this.messageNumber = messageNumber;
            }
        }
    }
}
