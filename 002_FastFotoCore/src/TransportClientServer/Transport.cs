/*
 * Exchanges length-prefixed JSON messages over a TCP connection to 127.0.0.1. Each frame is a
 * 4-byte little-endian body length followed by the UTF-8 JSON of a TransportMessage. Frames are
 * written whole under a shared lock and read back by a dedicated thread that passes every message
 * to handleMessageDelegate. The client numbers its messages -1, -2, … and the server 1, 2, …, so
 * the ids each side draws itself don't coincide. SendMessageSync waits for an entry under its id
 * in responsesQueue. A read or write failure, a zero length or a response timeout calls
 * Disconnect.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Concurrent;
using System.IO;
using FastFotoCore.ScanJob.Protocols;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace FastFotoCore.TransportClientServer
{
    public abstract class Transport
    {
        public delegate void HandleMessageDelegate(TransportMessage transportMessage);
        /// <summary>
        /// Raised on the read thread for every received message, in arrival order.
        /// </summary>
        public event HandleMessageDelegate handleMessageDelegate;
        public event Action onDisconnectDelegate;

        /// <summary>
        /// Assigned by the subclasses: the client connects it, the server receives it from its
        /// listener.
        /// </summary>
        public TcpClient tcpClient { get; protected set; }
        //key - message number, value - response from client/server
        public readonly ConcurrentDictionary<int, Object> responsesQueue = new ConcurrentDictionary<int, Object>();

        /// <summary>
        /// Static, so writes from every Transport instance in the process are serialized. Holding
        /// it while an id is drawn and the frame is written keeps ids in send order and stops two
        /// frames from interleaving on the stream.
        /// </summary>
        protected static readonly object _writeMessageSyncObject = new object();
        /// <summary>
        /// The id the next message will get; each subclass starts it at -1 or 1 and moves it after
        /// every use.
        /// </summary>
        protected volatile int _messageId;
        /// <summary>
        /// Set by Disconnect and checked by the read loop before each frame, so the read thread
        /// ends after its current iteration.
        /// </summary>
        protected volatile bool _shouldThreadsStop;

        public const string connectionIp = "127.0.0.1";

        protected Transport() { }

        protected abstract void ModifyMessageId();

        /// <summary>
        /// Can run more than once, from the read thread and from failed writes or timeouts, and it
        /// raises onDisconnectDelegate on every call.
        /// </summary>
        public void Disconnect()
        {
            tcpClient?.Close();
            _shouldThreadsStop = true;
            OnDisconnectDelegate();
        }

        /// <summary>
        /// A nonzero inheritedId is sent as the message's id instead of drawing a new one. Zero is
        /// reserved to mean no inherited id, which is why neither subclass starts counting at 0.
        /// </summary>
        public void SendMessageAsync<T>(T message, int inheritedId = 0) where T : struct
        {
            WriteMessageToStream(message, inheritedId);
        }

        /// <summary>
        /// Blocks the caller while polling responsesQueue. If no response arrives in time, the
        /// connection is dropped and the handler is never called.
        /// </summary>
        public void SendMessageSync<T>(T message, Action<Object> handler, int inheritedId = 0) where T : struct
        {
            int messageId = WriteMessageToStream(message, inheritedId);
            WaitAndProcessMessageResponse(messageId, handler);
        }

        /// <summary>
        /// Sends a Ping and waits for a response, so a dead peer is detected only after the full
        /// 10-second timeout, which also disconnects.
        /// </summary>
        public bool IsConnected()
        {
            bool isConnected = false;
            if (tcpClient != null && tcpClient.Connected)
            {
                var data = new Ping();
                bool gotResponse = false;
                SendMessageSync(data, (xObj) => { gotResponse = true; });
                isConnected = gotResponse;
            }
            return isConnected;
        }

        /// <summary>
        /// The thread is created in the foreground, so it can keep the process alive until the read
        /// loop stops.
        /// </summary>
        public void BeginReading(string threadName)
        {
            var thread = new Thread(ReadThread) { Name = threadName };
            thread.Start();
        }
        
        /// <summary>
        /// TypeNameHandling.Objects writes a $type for every object, so the reader can rebuild the
        /// concrete message struct. Example: a 10-byte JSON body yields a 14-byte frame starting 0A
        /// 00 00 00.
        /// </summary>
        private byte[] SerializeMessage(TransportMessage message)
        {
            var messageJson = JsonConvert.SerializeObject(message, new JsonSerializerSettings() { Formatting = Formatting.None, TypeNameHandling = TypeNameHandling.Objects });

            var byteMessage = System.Text.Encoding.UTF8.GetBytes(messageJson);

            var messageWithHeader = new byte[byteMessage.Length + 4];
            SerializeInt(byteMessage.Length).CopyTo(messageWithHeader, 0);
            byteMessage.CopyTo(messageWithHeader, 4);
            return messageWithHeader;
        }

        private TransportMessage DeserializeMessage(byte[] bytes)
        {
            var message = System.Text.Encoding.UTF8.GetString(bytes);

            // TypeNameHandling.Auto obeys incoming $type names, so the binder is what limits which
            // types a peer can make this side create.
            return (TransportMessage)JsonConvert.DeserializeObject(message, new JsonSerializerSettings() { Formatting = Formatting.None, TypeNameHandling = TypeNameHandling.Auto, SerializationBinder = new ProtocolSerializationBinder() });
        }

        /// <summary>
        /// Returns the id actually used. Example on a client: _messageId is -1, the message goes
        /// out as -1, and ModifyMessageId leaves -2 for the next send.
        /// </summary>
        private int WriteMessageToStream<T>(T message, int inheritedId = 0) where T : struct
        {
            int messageId;
            lock (_writeMessageSyncObject)
            {
                if (inheritedId == 0)
                {
                    messageId = _messageId;
                    ModifyMessageId();
                }
                else
                    messageId = inheritedId;
                var transportMessage = new TransportMessage(message, messageId);
                byte[] messageBytes = SerializeMessage(transportMessage);
                WriteToStream(messageBytes);
            }
            return messageId;
        }

        private void OnDisconnectDelegate()
        {
            onDisconnectDelegate?.Invoke();
        }

        /// <summary>
        /// Reads one frame per iteration: the length header first, then exactly that many body
        /// bytes.
        /// </summary>
        private async void ReadThread()
        {
            while (!_shouldThreadsStop)
            {
                try
                {
                    NetworkStream stream = tcpClient.GetStream();
                    if (stream != null && stream != Stream.Null)
                    {
                        //our first 4 bytes of data are the length of the upcoming message; a read
                        // may return fewer, so it goes on until all four have arrived or the peer
                        // has closed
                        byte[] bytesLength = new byte[4];
                        int lengthRead = 0, readNow;
                        // If the peer closes before sending anything, ReadAsync returns 0, the
                        // buffer stays all zeros, and the length decodes to 0.
                        while (lengthRead < 4 && (readNow = await stream.ReadAsync(bytesLength, lengthRead, 4 - lengthRead)) > 0)
                        {
                            lengthRead += readNow;
                        }
                        int messageLength = DeserializeInt(bytesLength);
                        // A zero length is treated as the peer leaving. continue then re-tests the
                        // loop flag, which Disconnect has just set, so the thread stops.
                        if (messageLength == 0)
                        {
                            Log.Debug("scanning", "ReadThread. length == 0. Disconnecting");
                            Disconnect();
                            continue;
                        }

                        //read serialized message from tcpClient
                        byte[] bytes = new byte[messageLength];
                        int left = messageLength;
                        int offset = 0;
                        // Read may return fewer bytes than requested, so the loop keeps reading
                        // until the whole body has arrived. A read of 0 means the peer closed
                        // the connection mid-message, which disconnects.
                        while (left > 0)
                        {
                            int read = stream.Read(bytes, offset, left);
                            if (read == 0)
                                throw new EndOfStreamException("The connection closed in the middle of a message.");
                            left -= read;
                            offset += read;
                        }
                        TransportMessage transportMessage = DeserializeMessage(bytes);

                        Log.Debug("scanning", $"Received message of type: {transportMessage.message.GetType()}");
                        // Handlers run on this thread, so a slow handler delays reading the next
                        // frame.
                        HandleMessage(transportMessage);
                    }
                }
                catch (Exception e)
                {
                    // Catches every failure, including a body rejected by the binder, and drops
                    // the connection instead of skipping the bad frame.
                    Log.Debug("scanning", "Conection lost: {0}", e);
                    Disconnect();
                }
            }
        }

        private void HandleMessage(TransportMessage transportMessage)
        {
            handleMessageDelegate?.Invoke(transportMessage);
        }

        /// <summary>
        /// Polls every 50 ms, so the default 10000 ms allows about 200 checks. A null handler
        /// returns at once without waiting, which makes a sync send behave like an async one.
        /// </summary>
        private void WaitAndProcessMessageResponse(int messageNumber, Action<Object> handler, int timeoutMilliseconds = 10000)
        {
            if (handler != null)
            {
                DateTime startingTime = DateTime.UtcNow;
                DateTime currentTime = DateTime.UtcNow;
                while (!responsesQueue.ContainsKey(messageNumber) && (currentTime - startingTime).TotalMilliseconds < timeoutMilliseconds)
                {
                    Thread.Sleep(50);
                    currentTime = DateTime.UtcNow;
                }

                if (!responsesQueue.ContainsKey(messageNumber))
                {
                    Log.Error("scanning", "Message timeout reached for message with id: {0}", messageNumber);
                    Disconnect();
                    return;
                }

                // The handler sees the response before its entry is removed; a failed removal is
                // only logged.
                handler(responsesQueue[messageNumber]);
                if (!responsesQueue.TryRemove(messageNumber, out var obj))
                {
                    Log.Error("scanning", $"responsesQueue does not contain a message with id: {messageNumber} to remove");
                }
            }
        }

        /// <summary>
        /// Reverses the bytes on big-endian hosts, so the length header is always little-endian
        /// whatever machine writes it.
        /// </summary>
        private byte[] SerializeInt(int n)
        {
            byte[] byteData = BitConverter.GetBytes(n);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(byteData);
            }
            return byteData;
        }

        /// <summary>
        /// On big-endian hosts the bytes are reversed inside the passed array, so that array is
        /// changed.
        /// </summary>
        private int DeserializeInt(byte[] byteArray, int offset = 0)
        {
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(byteArray, offset, 4);
            }
            return BitConverter.ToInt32(byteArray, offset);
        }

        /// <summary>
        /// Exceptions are swallowed after disconnecting, so the sender isn't told. A
        /// SendMessageSync whose write fails still waits out its full timeout.
        /// </summary>
        private void WriteToStream(byte[] msg)
        {
            try
            {
                NetworkStream stream = tcpClient.GetStream();
                stream.Write(msg, 0, msg.Length);
                stream.Flush();
            }
            catch (Exception e)
            {
                Log.Debug("scanning", "Conection lost: {0}", e);
                Disconnect();
            }
        }

        /// <summary>
        /// Allows only types from the TransportMessage assembly, primitives, enums, string,
        /// decimal, DateTime, Guid, arrays of allowed types, and generic types from that assembly
        /// or System.Collections.Generic whose arguments are all allowed. Example: List&lt;int&gt;
        /// passes, but List&lt;object&gt; is rejected because object meets no rule. A rejection
        /// throws, and the read loop then disconnects.
        /// </summary>
        private sealed class ProtocolSerializationBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = base.BindToType(assemblyName, typeName);
                if (type == null || !IsAllowedType(type))
                {
                    throw new JsonSerializationException($"Type {typeName} is not allowed in transport messages.");
                }
                return type;
            }

            private static bool IsAllowedType(Type type)
            {
                if (type.IsArray)
                    return IsAllowedType(type.GetElementType());

                bool isProtocolType = type.Assembly == typeof(TransportMessage).Assembly;
                if (type.IsGenericType)
                    return (isProtocolType || type.Namespace == "System.Collections.Generic")
                        && type.GetGenericArguments().All(IsAllowedType);

                return isProtocolType || type.IsPrimitive || type.IsEnum
                    || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(Guid);
            }
        }
    }

    /// <summary>
    /// Draws negative ids, starting at -1 and decreasing.
    /// </summary>
    public sealed class TransportClient : Transport
    {
        public TransportClient()
        {
            _messageId = -1;
        }

        private int _maxPortValue = 65535;

        override protected void ModifyMessageId() { _messageId--; }

        public bool InitializeConnection(int port)
        {
            bool result = true;
            // Ports outside 0–65535 return false without a connection attempt.
            if (0 > port || _maxPortValue < port)
            {
                result = false;
            }
            else
            {
                try
                {
                    // Connects synchronously; a refused or unreachable port throws
                    // SocketException, which makes the result false.
                    tcpClient = new TcpClient(connectionIp, port);
                    Log.Debug("scanner service", @"Tcp tcpClient created {0} at port: {1}", tcpClient.Connected, port);
                }
                catch (SocketException e)
                {
                    result = false;
                    Log.Warn("scanner service", "Could not create tcp tcpClient {0} at port: {1}", e.Message, port);
                }
            }
            return result;
        }
        
    }

    /// <summary>
    /// Draws positive ids starting at 1, and listens on the first free port from 13000 upward.
    /// </summary>
    public sealed class TransportServer : Transport
    {
        private TcpListener _listener;
        private const int _initialPort = 13_000;

        public TransportServer() : base()
        {
            listenerPort = null;
            _messageId = 1;
        }

        override protected void ModifyMessageId() { _messageId++; }

        public int? listenerPort { get; private set; }

        /// <summary>
        /// Tries successive ports until one starts listening. Example: if 13000 is taken, the
        /// listener ends up on 13001, which listenerPort then reports. Exceptions other than
        /// SocketException escape, leaving listenerPort unset.
        /// </summary>
        public void InitializeConnection()
        {
            int port = _initialPort;
            _listener = null;
            bool success = false;
            do
            {
                try
                {
                    IPAddress ipAddress = IPAddress.Parse(connectionIp);
                    _listener = new TcpListener(ipAddress, port);
                    _listener.Start();
                    success = true;
                }
                catch (SocketException)
                {
                    success = false;
                    Log.Debug("scanning", "Could not create listener at port {0}. Attempting to create listener at another port {1} ", port, port+1);
                    ++port;
                }
            } while (!success);

            listenerPort = port;
        }

        /// <summary>
        /// Blocks until a client connects, and needs InitializeConnection to have created _listener
        /// first.
        /// </summary>
        public void AcceptClient()
        {
            Log.Debug("scanning", "Waiting for a connection with scan service... at port {0}", listenerPort);
            tcpClient = _listener.AcceptTcpClient();
            Log.Debug("scanning", "connected with scan service... at port {0}", listenerPort);
        }
    }
}
