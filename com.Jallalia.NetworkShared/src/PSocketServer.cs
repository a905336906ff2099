/*
 * Serves TCP clients on Address:Port and answers discovery datagrams sent to a fixed multicast
 * group and port. Start first creates the listening, multicast-receiving and multicast-sending
 * sockets, then starts one thread that accepts connections and one that answers discovery queries.
 * Both threads poll with a one-second wait and check shouldRun each time, so Stop is only a flag
 * that they act on within about a second. Accepted connections become PSocketClient objects
 * through the ClientConnected event and are kept in clients until ClientDisconnect removes them.
 * Both events are invoked without a null check, so handlers must be subscribed before Start.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Collections;
using System.Threading;

namespace com.Jallalia.NetworkShared
{
	/// <summary>
	/// A handler returns the client object for the socket, or null to refuse it, in which case the
	/// socket is closed.
	/// </summary>
	public delegate PSocketClient ClientConnected(PSocketServer server, Socket socket);
	public delegate void ClientDisconnected(PSocketClient client);

	public class PSocketServer
	{
		String type;
		String hostname;
		int port;
		IPAddress address = IPAddress.Any;
		Socket listener;
		Socket multicaster;
		Socket multicastSender;
		Thread listenThread;
		Thread multicastListenThread;
		/// <summary>
		/// True from construction until the listen thread begins, and again once it has closed
		/// every socket.
		/// </summary>
		bool isStopped;
 		bool shouldRun;
		public event ClientConnected ClientConnected;
		public event ClientDisconnected ClientDisconnected;

		/// <summary>
		/// Written by the listen thread and by client threads through ClientDisconnect, always
		/// under a lock on the list itself.
		/// </summary>
		public ArrayList clients;

		public bool Running
		{
			get { return shouldRun; }
		}

		public bool Stopped
		{
			get { return isStopped; }
		}

		public int Port
		{
			get { return port;}
			set {port=value;}
		}

		/// <summary>
		/// The address the server runs on: the TCP bind and the interface of the multicast
		/// membership and sender.
		/// </summary>
		public IPAddress Address
		{
			get { return address; }
			set { address = value; }
		}

		public PSocketServer(String type, int port)
		{
			clients = new ArrayList();
			hostname = Dns.GetHostName();

			this.port = port;
			this.type = type;
			isStopped = true;
		}

		public void Start()
		{
			CreateSockets();

			listenThread = new Thread(new ThreadStart(ListenThreadRunner));
			multicastListenThread = new Thread(new ThreadStart(MulticastListenThreadRunner));

			shouldRun = true;
			listenThread.Start();
			multicastListenThread.Start ();
		}
		public void Stop()
		{
			shouldRun=false;
		}

		public void ClientDisconnect(PSocketClient client)
		{
		   // The event fires before the client leaves the list.
		   this.ClientDisconnected(client);
		   lock (clients)
			{
				clients.Remove(client);
			}
		}

		public void CreateSockets()
		{
			listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			// ReuseAddress lets the port be bound again while an earlier socket on it still
			// lingers.
			listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

			IPEndPoint local = new IPEndPoint(address, port);
			listener.Bind(local);

			//multicast
			IPAddress multAddr = IPAddress.Parse ("239.9.5.75");
			multicaster = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			IPEndPoint multLocal = new IPEndPoint (IPAddress.Any, 8910);

			multicaster.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
			IPEndPoint dest = new IPEndPoint(multAddr,8910);
			try {
				// If binding the shared port fails, the socket is connected to the group address
				// instead.
				multicaster.Bind(multLocal);
			}
			catch (Exception){
				multicaster.Connect (dest);
			}
			try {
				// Membership is taken on the interface given by Address. A failure anywhere in
				// this block is swallowed and can leave multicastSender null, which is why its
				// Close is guarded.
				multicaster.SetSocketOption(SocketOptionLevel.IP,SocketOptionName.AddMembership, new MulticastOption(multAddr,address));
				multicaster.SetSocketOption(SocketOptionLevel.IP,SocketOptionName.MulticastLoopback,1);
				multicaster.SetSocketOption(SocketOptionLevel.IP,SocketOptionName.MulticastTimeToLive,15);

				multicastSender = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				multicastSender.SetSocketOption(SocketOptionLevel.IP,SocketOptionName.MulticastInterface,address.GetAddressBytes());
				multicastSender.Connect (dest);
			}
			catch (Exception)
			{

			}
		}

		void MulticastListenThreadRunner ()
		{
			int poll_interval = 1000;
			int poll_time = poll_interval * 1000;

			IPAddress multAddr = IPAddress.Parse ("239.9.5.75");
			IPEndPoint dest = new IPEndPoint(multAddr,8910);

			while (shouldRun)
			{
				// 1000 * 1000 microseconds gives a one-second wait, so shouldRun is checked about
				// once a second.
				if (multicaster.Poll(poll_time, SelectMode.SelectRead))
				{
					try {
						byte[] buffer = new byte[1024];
						multicaster.Receive (buffer);
						MemoryStream stream = new MemoryStream (buffer,0,1024,true);
						BinaryReader reader = new BinaryReader(stream);
						// A datagram holds a 4-byte length followed by that many chars, read from
						// at most 1024 bytes.
						int l = reader.ReadInt32 ();
						char[] data = reader.ReadChars(l);
						String recmsg = new String(data);
						Console.WriteLine (recmsg);
				
						// A query whose first char is 'C' is answered with "S.{type} {hostname}
						// {port}", e.g. "S.chat host1 5000". The reply overwrites the same buffer
						// from position 0, and stream.Position then holds its byte count.
						if (data[0] == 'C')
						{
							String msg = String.Format ("S.{0} {1} {2}", type,hostname,port);
							stream.Position=0;
							BinaryWriter writer = new BinaryWriter (stream);
							writer.Write (msg.Length);
							writer.Write(msg.ToCharArray());

							multicastSender.SendTo (buffer,0,(int)stream.Position,SocketFlags.None,dest);
						}
					} catch (Exception)
					{
					}
				}
			}

			multicaster.Close();
			if (multicastSender != null)
				multicastSender.Close();
		}

		void ListenThreadRunner()
		{
			isStopped = false;

			// Up to 50 pending connections wait in the queue between polls.
			listener.Listen(50);
			int poll_interval = 1000;
			int poll_time = poll_interval * 1000;

			while (shouldRun)
			{
				if (listener.Poll(poll_time,SelectMode.SelectRead))
				{
					Socket client = listener.Accept();

					PSocketClient new_client = null;
					try
					{
						new_client = this.ClientConnected(this,client);
						if (new_client != null)
						{
							lock (clients)
							{
								clients.Add(new_client);
							}
							new_client.Start();
						}
						else
							client.Close();
					}
					catch (Exception)
					{
						// A handler that throws after a client object exists still gets
						// ClientDisconnected, and the socket is closed either way.
						if (new_client != null)
							this.ClientDisconnected(new_client);
						client.Close();
					}
				}
			}

			// Closing each socket makes its Handle loop exit and call ClientDisconnect, which
			// waits on this same lock until the loop is done.
			lock(clients)
			{
				foreach (PSocketClient client in clients)
				{
					try
					{
						client.ClientSocket.Close();
					}
					catch (Exception)
					{
					}
				}
			}
			listener.Close();
			// Set last, so Stopped being true means the listener and all client sockets have been
			// closed.
			isStopped = true;
		}
	}
}
