// Stand-in for the Lidgren.Network library, which no package registry here serves.
// It keeps the members this project calls and does the real work over TCP sockets on this
// machine: every message is an int32 length followed by its bytes, and the first frame a client
// sends is its hail message. TCP is reliable and ordered, which is the delivery the code asks for.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Lidgren.Network
{
    /// <summary>
    /// Delivery methods have no effect in this stub. Every message goes over TCP, reliably and in
    /// order, whereas Lidgren sends Unreliable messages as UDP datagrams that may be lost or
    /// reordered.
    /// </summary>
    public enum NetDeliveryMethod { Unreliable, ReliableOrdered }

    public enum NetSendResult { Sent, FailedNotConnected }

    public enum NetIncomingMessageType { StatusChanged, Data }

    public enum NetConnectionStatus : byte { Connected, Disconnected }

    public class NetPeerConfiguration
    {
        /// <summary>
        /// Nothing here compares AppIdentifier, unlike Lidgren, whose handshake refuses a peer with
        /// a different identifier.
        /// </summary>
        public string AppIdentifier;
        public int Port;

        public NetPeerConfiguration(string appIdentifier)
        {
            AppIdentifier = appIdentifier;
        }
    }

    public class NetOutgoingMessage
    {
        internal readonly MemoryStream Stream = new MemoryStream();
        readonly BinaryWriter writer;

        internal NetOutgoingMessage()
        {
            writer = new BinaryWriter(Stream, Encoding.UTF8);
        }

        public void Write(short value) { writer.Write(value); }
        public void Write(int value) { writer.Write(value); }
        public void Write(float value) { writer.Write(value); }
        public void Write(double value) { writer.Write(value); }
        public void Write(bool value) { writer.Write(value); }
        public void Write(byte value) { writer.Write(value); }
        public void Write(string value) { writer.Write(value ?? ""); }
        public void Write(byte[] value) { writer.Write(value); }
    }

    public class NetIncomingMessage
    {
        readonly BinaryReader reader;

        public NetIncomingMessageType MessageType { get; }
        public NetConnection SenderConnection { get; }

        internal NetIncomingMessage(NetIncomingMessageType type, NetConnection sender, byte[] data)
        {
            MessageType = type;
            SenderConnection = sender;
            reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8);
        }

        public short ReadInt16() { return reader.ReadInt16(); }
        public int ReadInt32() { return reader.ReadInt32(); }
        public float ReadFloat() { return reader.ReadSingle(); }
        public double ReadDouble() { return reader.ReadDouble(); }
        public bool ReadBoolean() { return reader.ReadBoolean(); }
        public byte ReadByte() { return reader.ReadByte(); }
        public string ReadString() { return reader.ReadString(); }

        public byte[] ReadBytes(int numberOfBytes)
        {
            byte[] bytes = reader.ReadBytes(numberOfBytes);
            if (bytes.Length != numberOfBytes)
                throw new EndOfStreamException();
            return bytes;
        }

        public short PeekInt16()
        {
            long position = reader.BaseStream.Position;
            short value = reader.ReadInt16();
            reader.BaseStream.Position = position;
            return value;
        }
    }

    /// <summary>
    /// One TCP connection. A reader thread turns its frames into incoming messages of the peer.
    /// </summary>
    public class NetConnection
    {
        readonly TcpClient tcp;
        readonly NetworkStream stream;
        readonly object sendLock = new object();

        public NetIncomingMessage RemoteHailMessage { get; internal set; }
        public NetConnectionStatus Status { get; private set; }

        internal NetConnection(TcpClient tcp)
        {
            this.tcp = tcp;
            tcp.NoDelay = true;
            stream = tcp.GetStream();
            Status = NetConnectionStatus.Connected;
        }

        internal bool Send(byte[] data)
        {
            try
            {
                lock (sendLock)
                {
                    stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
                    stream.Write(data, 0, data.Length);
                }
                return true;
            }
            catch (Exception)
            {
                Close();
                return false;
            }
        }

        /// <summary>
        /// Reads one frame; null when the connection is closed.
        /// </summary>
        internal byte[] Receive()
        {
            try
            {
                byte[] header = ReadExactly(4);
                return header == null ? null : ReadExactly(BitConverter.ToInt32(header, 0));
            }
            catch (Exception)
            {
                return null;
            }
        }

        byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    return null;
                read += n;
            }
            return buffer;
        }

        /// <summary>
        /// The bye message is ignored and the socket is simply closed, whereas Lidgren sends the
        /// string to the remote side as the disconnect reason.
        /// </summary>
        public void Disconnect(string byeMessage)
        {
            Close();
        }

        internal void Close()
        {
            Status = NetConnectionStatus.Disconnected;
            tcp.Close();
        }
    }

    public class NetPeer
    {
        protected readonly NetPeerConfiguration Configuration;
        readonly ConcurrentQueue<NetIncomingMessage> received = new ConcurrentQueue<NetIncomingMessage>();

        public NetPeer(NetPeerConfiguration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// The body is empty in this stub, whereas Lidgren's Start binds the socket and starts the
        /// peer's network thread. Only NetServer overrides it here.
        /// </summary>
        public virtual void Start()
        {
        }

        public NetOutgoingMessage CreateMessage()
        {
            return new NetOutgoingMessage();
        }

        /// <summary>
        /// Hands out what arrived, one message at a time; null when nothing is waiting.
        /// </summary>
        public NetIncomingMessage ReadMessage()
        {
            return received.TryDequeue(out NetIncomingMessage message) ? message : null;
        }

        internal void Enqueue(NetIncomingMessageType type, NetConnection sender, byte[] data)
        {
            received.Enqueue(new NetIncomingMessage(type, sender, data));
        }

        internal static NetSendResult Send(NetOutgoingMessage message, NetConnection connection)
        {
            if (connection == null || connection.Status != NetConnectionStatus.Connected)
                return NetSendResult.FailedNotConnected;
            return connection.Send(message.Stream.ToArray()) ? NetSendResult.Sent : NetSendResult.FailedNotConnected;
        }

        /// <summary>
        /// Reads frames of a connection on a thread of its own until it closes.
        /// </summary>
        internal void StartReading(NetConnection connection, Action<NetConnection> closed)
        {
            var thread = new Thread(() =>
            {
                byte[] frame;
                while ((frame = connection.Receive()) != null)
                    Enqueue(NetIncomingMessageType.Data, connection, frame);
                connection.Close();
                closed(connection);
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }

    public class NetClient : NetPeer
    {
        volatile NetConnection serverConnection;
        volatile bool shutDown;

        public NetClient(NetPeerConfiguration configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// The connection to the server once it is made; null before, and after it is lost.
        /// </summary>
        public NetConnection ServerConnection
        {
            get { return serverConnection; }
        }

        /// <summary>
        /// Connects in the background and never throws: a connection that fails is simply never
        /// reported in ServerConnection.
        /// </summary>
        public NetConnection Connect(string host, int port, NetOutgoingMessage hailMessage = null)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    var tcp = new TcpClient();
                    tcp.Connect(host, port);
                    var connection = new NetConnection(tcp);
                    connection.Send(hailMessage == null ? new byte[0] : hailMessage.Stream.ToArray());
                    if (shutDown)
                    {
                        connection.Close();
                        return;
                    }
                    serverConnection = connection;
                    StartReading(connection, c => { if (serverConnection == c) serverConnection = null; });
                }
                catch (Exception)
                {
                }
            });
            thread.IsBackground = true;
            thread.Start();
            // Always gives null here, unlike Lidgren, which returns the NetConnection it is
            // setting up. The connection appears later in ServerConnection, or never.
            return null;
        }

        public NetSendResult SendMessage(NetOutgoingMessage message, NetDeliveryMethod method)
        {
            return Send(message, serverConnection);
        }

        public void Shutdown(string byeMessage)
        {
            shutDown = true;
            NetConnection connection = serverConnection;
            serverConnection = null;
            if (connection != null)
                connection.Close();
        }
    }

    /// <summary>
    /// Listens on the configured port. A new connection is reported as a StatusChanged message
    /// (status byte Connected) whose sender holds the client's hail; a lost one as StatusChanged
    /// with Disconnected; every other frame as Data.
    /// </summary>
    public class NetServer : NetPeer
    {
        TcpListener listener;
        readonly List<NetConnection> connections = new List<NetConnection>();

        public NetServer(NetPeerConfiguration configuration)
            : base(configuration)
        {
        }

        public List<NetConnection> Connections
        {
            get { lock (connections) return new List<NetConnection>(connections); }
        }

        public override void Start()
        {
            listener = new TcpListener(IPAddress.Any, Configuration.Port);
            listener.Start();
            var thread = new Thread(() =>
            {
                while (true)
                {
                    TcpClient tcp;
                    try { tcp = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    var connection = new NetConnection(tcp);
                    byte[] hail = connection.Receive();
                    if (hail == null)
                    {
                        connection.Close();
                        continue;
                    }
                    connection.RemoteHailMessage = new NetIncomingMessage(NetIncomingMessageType.Data, connection, hail);
                    lock (connections) connections.Add(connection);
                    // The StatusChanged message carries only the status byte here, while Lidgren
                    // follows it with a reason string. A NetClient in this stub never receives
                    // StatusChanged messages at all.
                    Enqueue(NetIncomingMessageType.StatusChanged, connection, new[] { (byte)NetConnectionStatus.Connected });
                    StartReading(connection, c =>
                    {
                        lock (connections) connections.Remove(c);
                        Enqueue(NetIncomingMessageType.StatusChanged, c, new[] { (byte)NetConnectionStatus.Disconnected });
                    });
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public NetSendResult SendMessage(NetOutgoingMessage message, NetConnection recipient, NetDeliveryMethod method)
        {
            return Send(message, recipient);
        }

        public void Shutdown(string byeMessage)
        {
            listener.Stop();
            foreach (NetConnection connection in Connections)
                connection.Close();
        }
    }
}
