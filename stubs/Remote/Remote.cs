using System;
using System.Net.Sockets;
using System.Text;

namespace MediaBridge.Stubs
{
	/// <summary>
	/// Stand-in for the remote control: "Remote host port field..." sends one request, its fields
	/// joined by tabs, framed as a little-endian length and UTF-8 text, then prints every message
	/// it receives for three seconds (tabs shown as " | ", binary replies as their size).
	/// </summary>
	static class Remote
	{
		static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.Error.WriteLine("usage: Remote host port field...");
				return 2;
			}
			using (TcpClient tcp = new TcpClient(args[0], int.Parse(args[1])))
			{
				Socket socket = tcp.Client;
				byte[] request = Encoding.UTF8.GetBytes(string.Join("\t", args, 2, args.Length - 2));
				socket.Send(BitConverter.GetBytes(request.Length));
				socket.Send(request);
				DateTime end = DateTime.Now.AddSeconds(3);
				while (DateTime.Now < end)
				{
					if (!socket.Poll(100000, SelectMode.SelectRead))
						continue;
					byte[] length = Read(socket, 4);
					if (length == null)
						break;
					byte[] message = Read(socket, BitConverter.ToInt32(length, 0));
					if (message == null)
						break;
					string text = Encoding.UTF8.GetString(message);
					if (text.IndexOf('\0') >= 0 || text.IndexOf('\uFFFD') >= 0)
						Console.WriteLine("[" + message.Length + " bytes]");
					else
						Console.WriteLine(text.Replace("\t", " | "));
				}
			}
			return 0;
		}

		static byte[] Read(Socket socket, int count)
		{
			byte[] buffer = new byte[count];
			for (int got = 0; got < count; )
			{
				int n = socket.Receive(buffer, got, count - got, SocketFlags.None);
				if (n == 0)
					return null;
				got += n;
			}
			return buffer;
		}
	}
}
