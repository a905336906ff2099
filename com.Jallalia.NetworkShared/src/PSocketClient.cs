/*
 * Runs one accepted TCP connection on its own thread for a PSocketServer. The server builds a
 * subclass through its ClientConnected event and calls Start, which runs Handle on the thread made
 * in the constructor. Handle polls the socket in a loop: readable data goes to MessagePending, a
 * poll that ends with nothing to read goes to Idle, and a false from either ends the connection.
 * After the loop the socket is closed and the server's ClientDisconnect is called. The Write
 * overloads send integers low byte first.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Net;

namespace com.Jallalia.NetworkShared
{
	public abstract class PSocketClient
	{
		/// <summary>
		/// The thread is only created here; nothing runs until Start is called.
		/// </summary>
		public PSocketClient(PSocketServer server, Socket socket)
		{
			this.server=server;
			this.client=socket;
			this.t = new Thread(new ThreadStart(this.Handle));
		}
	
		/// <summary>
		/// Called by Handle each time a poll wait ends with nothing to read; returning false closes
		/// the connection.
		/// </summary>
		public abstract bool Idle();
		public abstract bool MessagePending();

		public Socket ClientSocket
		{
			get { return client; }
		}

		public static int PollInterval
		{
			get { return PSocketClient.pollInterval; }
			set { PSocketClient.pollInterval=value; }
		}

		public string AddressString
		{
			get
			{
				if (this.addr_string == null)
					this.addr_string =((IPEndPoint)client.RemoteEndPoint).Address+":"+((IPEndPoint)client.RemoteEndPoint).Port.ToString();
				return this.addr_string;
			}
		}

		public void Start()
		{
			t.Start();
		}

		/// <summary>
		/// Little-endian: 0x1234 goes out as the bytes 0x34, 0x12.
		/// </summary>
		public void Write(short val)
		{
			byte[] b = new byte[2];
			b[1] = (byte)((val & 0xFF00)>>8);
			b[0] = (byte)((val & 0xFF));
			client.Send(b);
		}

		public void Write(int val)
		{
			byte[] b = new byte[4];
			b[3]= (byte)((val & 0xFF000000) >> 24);
			b[2]= (byte)((val & 0x00FF0000) >> 16);
			b[1]= (byte)((val & 0x0000FF00) >> 8);
			b[0]= (byte)((val & 0x000000FF));
			client.Send(b);
		}


		public virtual bool Handshake()
		{
			return true;
		}

		public int PollTimeout
		{
			get {return this.poll_timeout;}
			set {this.poll_timeout = value;}
		}

		public bool Running
		{
			get { return server.Running; }
		}

		protected PSocketServer server;
		protected Socket client;
		/// <summary>
		/// Shared by every client; Handle reads it once after its start-up sleep, so a change only
		/// reaches handlers that have not read it yet.
		/// </summary>
		static int pollInterval = 1000;
		int poll_timeout;
 		private Thread t;
		private string addr_string;

		public void Handle()
		{
			try
			{
				int poll_interval = 1000;

				Thread.Sleep(250);

				try
				{
					poll_interval = PollInterval;
				}
				catch (Exception)
				{
				}
				// PollInterval is in milliseconds and Poll takes microseconds, so the default 1000
				// gives a wait of 1000 * 1000 = 1,000,000 microseconds per poll.
				int poll_time = poll_interval * 1000;

				while (server.Running && client.Connected)
				{
					try
					{
						// Poll also reports readable when the peer has closed; Available is then
						// 0, and the throw sends control to the catch, which ends the loop.
						if (client.Poll(poll_time, SelectMode.SelectRead))
						{
							if (!client.Connected || client.Available == 0)
							{
								throw new Exception("Poll returned true, but no data available (" + client.Connected + "," + client.Available + ")");
							}

							if (MessagePending() == false)
							{
								//break out if we didn't handle the request
								break;
							}

						}
						else
						{
							//no messages pending and the client is still good -- idle it.
							if (client.Connected == true)
							{
								if (Idle() == false)
									//breaking out is like hanging up the phone
									break;
							}
						}
					}
					catch (Exception e)
					{
						// Only this exact message sleeps and retries; every other exception leaves
						// the loop.
						if (e.Message.Equals("The message filter indicated that the application is busy."))
						{
							Thread.Sleep(250);
							continue;
						}
						else if (e.Message.StartsWith("Cannot access a disposed object named \"System.Net.Sockets.Socket\""))
						{
							break;
						}
						else
						{
							break;
						}
					}
				}
				client.Close();
			}
			catch (Exception)
			{
			}
			finally
			{
				// In finally, so the server is told even when Close or the loop throws.
				server.ClientDisconnect(this);
			}
		}
	}
}
