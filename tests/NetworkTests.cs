using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.Jallalia.NetworkShared;
using Xunit;

namespace com.Jallalia.MediaBridge.Tests
{
	public class NetworkTests
	{
		/// <summary>
		/// Counts received messages and idle calls so tests can wait on them.
		/// </summary>
		class CountingClient : PSocketClient
		{
			public int Messages, Idles;

			public CountingClient(PSocketServer server, Socket socket) : base(server, socket)
			{
			}

			public override bool MessagePending()
			{
				// Draining all available bytes at once makes a small write count as one message.
				byte[] buffer = new byte[client.Available];
				client.Receive(buffer);
				Messages++;
				return true;
			}

			public override bool Idle()
			{
				Idles++;
				return true;
			}
		}

		public static int FreePort()
		{
			// Port 0 lets the system pick a port, which is then released; it stays free only until
			// something else binds it.
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public static PSocketServer StartServer(string type, ClientConnected connected, ClientDisconnected disconnected)
		{
			PSocketServer server = new PSocketServer(type, FreePort());
			server.Address = IPAddress.Loopback;
			server.ClientConnected += connected;
			server.ClientDisconnected += disconnected;
			server.Start();
			// Start returns before listening; this waits up to 2 s (100 × 20 ms) for Stopped to
			// clear.
			for (int i = 0; i < 100 && server.Stopped; i++)
				Thread.Sleep(20);
			return server;
		}

		public static bool WaitFor(Func<bool> condition, int ms = 5000)
		{
			for (int waited = 0; !condition() && waited < ms; waited += 20)
				Thread.Sleep(20);
			// Checked once more, so a condition that turns true at the deadline still passes.
			return condition();
		}

		[Fact]
		public void ServesAClientUntilItLeavesAndReleasesThePortOnStop()
		{
			// This is static and affects every client, so idle calls arrive quickly here.
			PSocketClient.PollInterval = 50;
			CountingClient session = null;
			int disconnects = 0;
			PSocketServer server = StartServer("Test", (s, socket) => session = new CountingClient(s, socket), c => disconnects++);

			TcpClient peer = new TcpClient();
			peer.Connect(IPAddress.Loopback, server.Port);
			Assert.True(WaitFor(() => session != null && session.Idles > 0));
			Assert.Single(server.clients);
			peer.GetStream().Write(new byte[] { 1, 2, 3 }, 0, 3);
			Assert.True(WaitFor(() => session.Messages == 1));

			peer.Close();
			Assert.True(WaitFor(() => disconnects == 1));
			Assert.Empty(server.clients);

			server.Stop();
			Assert.True(WaitFor(() => server.Stopped));
			TcpListener again = new TcpListener(IPAddress.Loopback, server.Port);
			// Binding the same port again succeeds only if Stop released the listener.
			again.Start();
			again.Stop();
		}

		static byte[] Packet(string text)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			// The length is followed by the chars in UTF-8: "C?" gives 4 length bytes holding 2,
			// then 2 bytes, 6 in all.
			writer.Write(text.Length);
			writer.Write(text.ToCharArray());
			return stream.ToArray();
		}

		[Fact]
		public void DiscoveryAnswersOnlyRequestsStartingWithC()
		{
			PSocketServer server = StartServer("Test", (s, socket) => null, c => { });
			try
			{
				Assert.Equal(0, Discover("X?", "S.Test " + Dns.GetHostName() + " " + server.Port));
				Assert.Equal(1, Discover("C?", "S.Test " + Dns.GetHostName() + " " + server.Port));
			}
			finally
			{
				server.Stop();
			}
		}

		public static int Discover(string request, string expected)
		{
			IPAddress group = IPAddress.Parse("239.9.5.75");
			Socket peer = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			// ReuseAddress lets this socket share the discovery port with the server on the same
			// machine.
			peer.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
			peer.Bind(new IPEndPoint(IPAddress.Any, 8910));
			peer.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(group, IPAddress.Loopback));
			peer.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
			peer.SendTo(Packet(request), new IPEndPoint(group, 8910));
			int replies = 0;
			byte[] buffer = new byte[1024];
			// Reads until a second passes with nothing new. The looped-back request itself never
			// matches, so it is not counted.
			while (peer.Poll(1000000, SelectMode.SelectRead))
			{
				int n = peer.Receive(buffer);
				// The 4-byte length prefix is skipped before comparing the text.
				if (n == Packet(expected).Length && Encoding.UTF8.GetString(buffer, 4, n - 4) == expected)
					replies++;
			}
			peer.Close();
			return replies;
		}


		[Fact]
		public void WritesPutTheLowByteFirst()
		{
			PSocketServer server = StartServer("Test", (s, socket) =>
			{
				CountingClient client = new CountingClient(s, socket);
				client.Write((short)0x1234);
				client.Write(0x12345678);
				return client;
			}, c => { });
			TcpClient peer = new TcpClient();
			peer.Connect(IPAddress.Loopback, server.Port);
			byte[] got = new byte[6];
			// A stream read may return fewer bytes than asked for, so the loop continues until all
			// six arrive.
			for (int read = 0; read < 6; )
				read += peer.GetStream().Read(got, read, 6 - read);
			Assert.Equal(new byte[] { 0x34, 0x12, 0x78, 0x56, 0x34, 0x12 }, got);
			server.Stop();
		}
	}
}
