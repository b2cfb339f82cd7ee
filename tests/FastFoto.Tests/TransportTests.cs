/*
 * Runs TransportServer and TransportClient over a local TCP connection. Connect opens the
 * listener, connects a client to its port, and accepts it. After BeginReading, each side reads on
 * its own and passes each message to handleMessageDelegate. The tests cover a request answered
 * under its message number, refusal of payloads outside the protocol, and a reader fed a raw frame
 * in pieces: a four-byte length from BitConverter followed by a UTF-8 JSON body carrying type
 * names.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FastFotoCore.ScanJob.Protocols;
using FastFotoCore.TransportClientServer;
using Newtonsoft.Json;
using TWAINWorkingGroup;
using TWAINWorkingGroupToolkit;
using Xunit;

namespace FastFoto.Tests
{
    public class TransportTests
    {
        /// <summary>
        /// Serializable, but not a protocol message. The server is expected to drop the connection
        /// rather than pass it on.
        /// </summary>
        [Serializable]
        private struct OutsideTheProtocol
        {
            public string text;
        }

        /// <summary>
        /// Without [Serializable], SendMessageAsync throws SerializationException before anything
        /// is sent.
        /// </summary>
        private struct NotSerializable
        {
        }

        private static TransportClient Connect(TransportServer server)
        {
            // The listener must be open before the client connects. The pending connection waits
            // until AcceptClient takes it.
            server.InitializeConnection();
            var client = new TransportClient();
            Assert.True(client.InitializeConnection(server.listenerPort.Value));
            server.AcceptClient();
            return client;
        }

        [Fact]
        public void RequestIsAnsweredUnderItsMessageNumber()
        {
            var server = new TransportServer();
            var client = Connect(server);
            // The client echoes the request's dg, dat and msg, appends text to sz_memRef, and
            // replies under the request's message number so that the server can match the answer.
            client.handleMessageDelegate += message =>
            {
                var request = (TwainRequest)message.message;
                client.SendMessageAsync(new TwainResponse { dg = request.dg, dat = request.dat, msg = request.msg, sts = TWAINCSToolkit.STS.SUCCESS, sz_memRef = request.sz_memRef + " FF-640" }, message.messageNumber);
            };
            // Storing replies under their number is what SendMessageSync waits on. The empty-queue
            // check below shows the entry is removed once taken.
            server.handleMessageDelegate += message => server.responsesQueue[message.messageNumber] = message.message;
            client.BeginReading("test client");
            server.BeginReading("test server");

            object answer = null;
            server.SendMessageSync(new TwainRequest { dg = TWAIN.DG.CONTROL, dat = TWAIN.DAT.IDENTITY, msg = TWAIN.MSG.GETFIRST, sz_memRef = "source" }, response => answer = response);

            var twainResponse = Assert.IsType<TwainResponse>(answer);
            Assert.Equal(TWAIN.MSG.GETFIRST, twainResponse.msg);
            Assert.Equal("source FF-640", twainResponse.sz_memRef);
            Assert.Empty(server.responsesQueue);
            client.Disconnect();
            server.Disconnect();
        }

        [Fact]
        public void PayloadOutsideTheProtocolIsRefused()
        {
            var server = new TransportServer();
            var client = Connect(server);
            var disconnected = new ManualResetEventSlim();
            bool handled = false;
            server.handleMessageDelegate += message => handled = true;
            server.onDisconnectDelegate += () => disconnected.Set();
            server.BeginReading("test server");

            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => client.SendMessageAsync(new NotSerializable()));
            // The refused payload ends the connection: the disconnect handler fires and the
            // message handler never runs.
            client.SendMessageAsync(new OutsideTheProtocol { text = "x" });

            Assert.True(disconnected.Wait(5000));
            Assert.False(handled);
            client.Disconnect();
        }

        [Fact]
        public void LengthSplitAcrossReadsIsReadWholeAndAPeerClosingMidMessageDisconnects()
        {
            var server = new TransportServer();
            server.InitializeConnection();
            // A raw TcpClient writes the frame bytes itself, so the test controls where the length
            // prefix is split.
            var peer = new TcpClient(Transport.connectionIp, server.listenerPort.Value);
            server.AcceptClient();
            var received = new BlockingCollection<object>();
            var disconnected = new ManualResetEventSlim();
            server.handleMessageDelegate += message => received.Add(message.message);
            server.onDisconnectDelegate += () => disconnected.Set();
            server.BeginReading("test server");
            // TypeNameHandling.Objects writes the type name into the JSON so that the reader can
            // rebuild a Ping. The frame is that body prefixed by its int length, so a body of N
            // bytes gives a frame of N+4 bytes.
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new TransportMessage(new Ping(), -1), new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects }));
            var frame = BitConverter.GetBytes(body.Length).Concat(body).ToArray();
            var stream = peer.GetStream();

            // Two bytes of the length first; once the reader has taken them, the rest.
            stream.Write(frame, 0, 2);
            // Available reaching 0 means the reader has taken the two bytes. The rest then arrives
            // in a separate read, and the reader must join both parts of the length.
            Assert.True(SpinWait.SpinUntil(() => server.tcpClient.Available == 0, 5000));
            stream.Write(frame, 2, frame.Length - 2);
            Assert.True(received.TryTake(out var message, 5000));
            Assert.IsType<Ping>(message);

            // A frame that promises more than arrives before the peer closes.
            stream.Write(frame, 0, frame.Length - 1);
            peer.Close();
            Assert.True(disconnected.Wait(5000));
            Assert.Empty(received);
        }
    }
}
