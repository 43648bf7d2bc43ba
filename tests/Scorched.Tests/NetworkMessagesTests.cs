/*
 * Checks the message layer over real loopback TCP connections of the Lidgren stub. Listen and
 * Connect set up a server and a client, and Wait polls a condition for a bounded time, because
 * connecting and delivery happen on background threads. The round-trip test builds every concrete
 * MessageBase subclass by reflection and fills each public field with seed-derived values. It
 * sends them all from the client, loads what the server reads, and compares them in order. The
 * second test checks that Load throws on an unknown type code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using ScorchedNetworkMessages;
using Xunit;

namespace Scorched.Tests
{
    public class NetworkMessagesTests
    {
        /// <summary>
        /// A server and a client of the Lidgren stand-in joined over a real TCP connection.
        /// </summary>
        internal static (NetServer server, int port) Listen()
        {
            // Binding port 0 makes the system choose a free port. The probe is stopped so the
            // NetServer can bind that number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new NetServer(new NetPeerConfiguration("Scorched") { Port = port });
            server.Start();
            return (server, port);
        }

        internal static (NetServer server, NetClient client) Connect()
        {
            var (server, port) = Listen();
            var client = new NetClient(new NetPeerConfiguration("Scorched"));
            client.Start();
            client.Connect("127.0.0.1", port);
            // Connect returns at once and works on a background thread, so ServerConnection is
            // polled until it is set.
            Wait(() => client.ServerConnection != null);
            return (server, client);
        }

        internal static void Wait(Func<bool> condition)
        {
            bool met = false;
            // At most 500 checks 10 ms apart, about five seconds. The assertion uses the last
            // result.
            for (int i = 0; i < 500 && !(met = condition()); i++)
                Thread.Sleep(10);
            Assert.True(met);
        }

        /// <summary>
        /// The seed is the field's position among the filled fields, starting at 1, so fields of
        /// one message get different values: a short first gets 4, an int second gets 2007.
        /// </summary>
        static object SampleValue(Type type, int seed)
        {
            if (type == typeof(short)) return (short)(seed + 3);
            if (type == typeof(int)) return seed * 1000 + 7;
            if (type == typeof(float)) return seed + 0.25f;
            if (type == typeof(double)) return seed + 0.125;
            if (type == typeof(bool)) return seed % 2 == 1;
            if (type == typeof(string)) return "name " + seed;
            if (type == typeof(Vector3)) return new Vector3(seed, seed + 0.5f, -seed);
            // Byte i is the low 8 bits of i times seed, so seed 2 gives 0, 2, 4 … 254, 0 over
            // 1,500,000 bytes.
            if (type == typeof(byte[])) return Enumerable.Range(0, 1500000).Select(i => (byte)(i * seed)).ToArray();
            // The member is picked by the seed modulo the member count: seed 5 on a three-member
            // enum takes index 2.
            if (type.IsEnum) return Enum.GetValues(type).GetValue(seed % Enum.GetValues(type).Length);
            throw new NotSupportedException(type.Name);
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            // Type is neither filled nor compared field by field; it is compared on its own after
            // the round trip.
            return type.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.Name != "Type");
        }

        [Fact]
        public void EveryMessageTypeCrossesTheWireWithEveryFieldEqual()
        {
            var types = typeof(MessageBase).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(MessageBase)) && !t.IsAbstract).ToList();
            // A MessageType value without a concrete class, or a class too many, fails here.
            Assert.Equal(Enum.GetValues(typeof(MessageType)).Length, types.Count);

            var (server, client) = Connect();
            var sent = new List<MessageBase>();
            foreach (Type type in types)
            {
                var message = (MessageBase)Activator.CreateInstance(type);
                int seed = 1;
                foreach (FieldInfo field in Fields(type))
                    field.SetValue(message, SampleValue(field.FieldType, seed++));
                sent.Add(message);
                // Everything is sent before anything is read. The stream keeps order, so
                // received[i] is the answer to sent[i].
                Assert.Equal(NetSendResult.Sent, client.SendMessage(message.ToNetOutgoingMessage(client), NetDeliveryMethod.ReliableOrdered));
            }

            var received = new List<MessageBase>();
            Wait(() =>
            {
                NetIncomingMessage incoming;
                while ((incoming = server.ReadMessage()) != null)
                    if (incoming.MessageType == NetIncomingMessageType.Data)
                        received.Add(MessageBase.Load(incoming));
                return received.Count == sent.Count;
            });

            for (int i = 0; i < sent.Count; i++)
            {
                Assert.IsType(sent[i].GetType(), received[i]);
                Assert.Equal(sent[i].Type, received[i].Type);
                foreach (FieldInfo field in Fields(sent[i].GetType()))
                    Assert.True(Equals(field.GetValue(sent[i]), field.GetValue(received[i])) || field.FieldType == typeof(byte[]) && ((byte[])field.GetValue(sent[i])).SequenceEqual((byte[])field.GetValue(received[i])), sent[i].Type + "." + field.Name);
            }
            client.Shutdown("bye");
            server.Shutdown("bye");
        }

        [Fact]
        public void UnknownTypeCodeIsRefused()
        {
            var (server, client) = Connect();
            NetOutgoingMessage message = client.CreateMessage();
            // 999 goes where Load reads the type code.
            message.Write((short)999);
            message.Write((short)-1);
            client.SendMessage(message, NetDeliveryMethod.ReliableOrdered);

            NetIncomingMessage incoming = null;
            Wait(() => (incoming = server.ReadMessage()) != null && incoming.MessageType == NetIncomingMessageType.Data);
            // Assert.Throws passes only for exactly Exception, not a subclass of it.
            Assert.Throws<Exception>(() => MessageBase.Load(incoming));
            client.Shutdown("bye");
            server.Shutdown("bye");
        }
    }
}
