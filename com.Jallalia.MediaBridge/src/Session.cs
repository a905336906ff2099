using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using com.Jallalia.MediaBridge.Plugin;
using com.Jallalia.NetworkShared;

namespace com.Jallalia.MediaBridge
{
	/// <summary>
	/// One remote's session. Each message, both ways, is a little-endian length and that many
	/// bytes of UTF-8 text whose fields are separated by tabs; each request gets one reply: OK,
	/// ERR and a text, or L, the action and a row per line. Idle pushes "S variable value" for
	/// every variable that changed since this remote last got it.
	/// </summary>
	public class Session : PSocketClient
	{
		/// <summary>
		/// The last values each instance's CustomIdle reported, shared by that instance's sessions.
		/// </summary>
		static ConditionalWeakTable<MBInstance, Hashtable> customValues = new ConditionalWeakTable<MBInstance, Hashtable>();

		CachingPlugin plugin;
		MBInstance instance;
		Hashtable sent = new Hashtable();

		public Session(PSocketServer server, Socket socket, CachingPlugin plugin, MBInstance instance) : base(server, socket)
		{
			this.plugin = plugin;
			this.instance = instance;
		}

		public override bool MessagePending()
		{
			byte[] length = Read(4);
			// The length is little-endian: bytes 05 00 00 00 give 5.
			string[] request = Encoding.UTF8.GetString(Read(length[0] | length[1] << 8 | length[2] << 16 | length[3] << 24)).Split('\t');
			byte[] reply;
			// Sessions that share an instance take turns on it; the reply is sent after the lock
			// is released, so a slow remote holds no one else up.
			lock (instance)
			{
				try
				{
					reply = Run(request);
				}
				catch (Exception e)
				{
					// Any failure, such as a missing field or a number that does not parse,
					// becomes an ERR reply, and the session goes on.
					reply = Text("ERR\t" + e.Message);
				}
			}
			Send(reply);
			return true;
		}

		public override bool Idle()
		{
			ArrayList changed = new ArrayList();
			lock (instance)
			{
				try
				{
					// sent holds the last value given to this remote for each name, so the first
					// idle sends every variable.
					foreach (string[] variable in Variables())
						if (!variable[1].Equals(sent[variable[0]]))
							changed.Add(variable);
				}
				catch (Exception)
				{
					// The player did not answer; the next idle tries again.
				}
			}
			foreach (string[] variable in changed)
			{
				// The value is recorded per remote, so each session pushes a change to its own
				// remote once.
				sent[variable[0]] = variable[1];
				Send(Text("S\t" + variable[0] + "\t" + variable[1]));
			}
			return true;
		}

		byte[] Read(int count)
		{
			byte[] buffer = new byte[count];
			for (int got = 0; got < count; )
			{
				int n = client.Receive(buffer, got, count - got, SocketFlags.None);
				// Receive gives 0 only when the remote has shut the connection down.
				if (n == 0)
					throw new IOException("The remote closed the connection.");
				got += n;
			}
			return buffer;
		}

		void Send(byte[] data)
		{
			Write(data.Length);
			client.Send(data);
		}

		static byte[] Text(string text)
		{
			return Encoding.UTF8.GetBytes(text);
		}

		static string Flag(bool value)
		{
			return value ? "1" : "0";
		}

		/// <summary>
		/// Every variable with its value now: the core ones, then the instance's custom ones.
		/// </summary>
		ArrayList Variables()
		{
			ArrayList list = new ArrayList();
			MBItem item = instance.CurrentItem;
			list.Add(new string[] { "MP.PlayState", Flag(instance.PlayState) });
			list.Add(new string[] { "MP.Volume", Convert.ToString(instance.Volume) });
			list.Add(new string[] { "MP.Mute", Flag(instance.Mute) });
			list.Add(new string[] { "MP.Balance", Convert.ToString(instance.Balance) });
			list.Add(new string[] { "MP.Shuffle", Flag(instance.ShuffleState) });
			list.Add(new string[] { "MP.Repeat", Flag(instance.ContinuousState) });
			list.Add(new string[] { "MP.TrackPosition", Convert.ToString(instance.TrackPosition) });
			list.Add(new string[] { "MP.PlaylistPosition", Convert.ToString(instance.PlaylistPosition) });
			list.Add(new string[] { "MP.PlaylistLength", Convert.ToString(instance.CurrentPlaylistLength) });
			// With no current item, the rating reads 0 and the texts read empty.
			list.Add(new string[] { "MP.Rating", item == null ? "0" : Convert.ToString(item.Rating) });
			list.Add(new string[] { "MP.Track", item == null ? "" : item.Name });
			list.Add(new string[] { "MP.Artist", item == null ? "" : item.Artist });
			list.Add(new string[] { "MP.Album", item == null ? "" : item.Album });
			list.Add(new string[] { "MP.TrackLength", item == null ? "" : item["TrackLength"] });
			list.Add(new string[] { "MP.EQ", Flag(instance.EQOn) });
			for (int band = 0; band < instance.EQBandCount; band++)
				list.Add(new string[] { "MP.EQ." + band, Convert.ToString(instance.GetEQBand(band)) });
			// Custom values are kept per instance and live as long as it does; a name that
			// CustomIdle stops reporting keeps its last value and is still listed.
			Hashtable custom = customValues.GetOrCreateValue(instance);
			if (instance is CustomHandler)
				foreach (CustomVariable variable in ((CustomHandler)instance).CustomIdle())
					custom[variable.Name] = variable.Value;
			foreach (DictionaryEntry variable in custom)
				list.Add(new string[] { (string)variable.Key, (string)variable.Value });
			return list;
		}

		/// <summary>
		/// Sets a core variable; false when the name is not one of them.
		/// </summary>
		bool SetVariable(string name, string value)
		{
			switch (name)
			{
				// "1" means true; any other text means false.
				case "MP.PlayState": instance.PlayState = value == "1"; break;
				case "MP.Volume": instance.Volume = int.Parse(value); break;
				case "MP.Mute": instance.Mute = value == "1"; break;
				case "MP.Balance": instance.Balance = int.Parse(value); break;
				case "MP.Shuffle": instance.ShuffleState = value == "1"; break;
				case "MP.Repeat": instance.ContinuousState = value == "1"; break;
				case "MP.TrackPosition": instance.TrackPosition = long.Parse(value); break;
				case "MP.PlaylistPosition": instance.PlaylistPosition = int.Parse(value); break;
				// With no current item this throws, and the remote gets ERR.
				case "MP.Rating": instance.CurrentItem.Rating = int.Parse(value); break;
				case "MP.EQ": instance.EQOn = value == "1"; break;
				default:
					int band;
					// "MP.EQ.3" sets band 3; "MP.EQ.x" is not a core name.
					if (!name.StartsWith("MP.EQ.") || !int.TryParse(name.Substring(6), out band))
						return false;
					instance.SetEQBand(band, int.Parse(value));
					break;
			}
			return true;
		}

		byte[] Run(string[] request)
		{
			// rest holds the fields after the command: "X\tALBUM\tBlue\tplay" gives rest {ALBUM,
			// Blue, play} and args {Blue, play}.
			string[] rest = new string[request.Length - 1];
			Array.Copy(request, 1, rest, 0, rest.Length);
			// An S with a name that is not core falls through to the custom command below.
			if (request[0] == "S" && SetVariable(request[1], request[2]))
				return Text("OK");
			if (request[0] == "X")
			{
				string[] args = new string[rest.Length - 1];
				Array.Copy(rest, 1, args, 0, args.Length);
				byte[] reply = Action(rest[0], args);
				// An X action that is not core also falls through, with the action as the first
				// field of rest.
				if (reply != null)
					return reply;
			}
			if (!(instance is CustomHandler))
				return Text("ERR\tUnknown command " + string.Join(" ", request));
			((CustomHandler)instance).CallCustomCommand(new CustomCommand(request[0], rest));
			return Text("OK");
		}

		static PlayMode Mode(string mode)
		{
			// Names match case-insensitively; an unknown name throws, which becomes ERR.
			return (PlayMode)Enum.Parse(typeof(PlayMode), mode, true);
		}

		static byte[] Result(bool done, string action)
		{
			return Text(done ? "OK" : "ERR\t" + action + " failed");
		}

		static byte[] List(string action, string[] rows)
		{
			// With no rows the reply is just "L\tACTION"; each row follows on its own line.
			return Text("L\t" + action + (rows.Length > 0 ? "\n" + string.Join("\n", rows) : ""));
		}

		static byte[] Items(string action, MBItem[] items)
		{
			string[] rows = new string[items.Length];
			for (int i = 0; i < items.Length; i++)
				rows[i] = string.Join("\t", new string[] { items[i].UniqueKey, items[i].Name, items[i].Artist, items[i].Album, items[i]["TrackLength"], items[i].Filename });
			return List(action, rows);
		}

		/// <summary>
		/// Lists the playlist, or plays it when a mode, and maybe an item number, follow its
		/// first count arguments.
		/// </summary>
		static byte[] ListOrPlay(string action, MBPlaylist playlist, string[] args, int count)
		{
			if (args.Length <= count)
				return Items(action, playlist.Items);
			// "ALBUM\tBlue" lists the tracks; "ALBUM\tBlue\tplay\t3" plays item 3; with no item,
			// -1 is passed.
			return Result(playlist.Play(Mode(args[count]), args.Length > count + 1 ? int.Parse(args[count + 1]) : -1), action);
		}

		/// <summary>
		/// The cached items whose keys are args from index first on.
		/// </summary>
		MBItem[] ItemsByKey(string[] args, int first)
		{
			ArrayList items = new ArrayList();
			for (int i = first; i < args.Length; i++)
				foreach (MBItem item in plugin.CachedItems)
					if (item.UniqueKey == args[i])
					{
						items.Add(item);
						break;
					}
			return (MBItem[])items.ToArray(typeof(MBItem));
		}

		/// <summary>
		/// Runs one X action; null when the action is not a core one.
		/// </summary>
		byte[] Action(string action, string[] args)
		{
			switch (action)
			{
				case "PLAY": instance.Play(); return Text("OK");
				case "PAUSE": instance.Pause(); return Text("OK");
				case "STOP": instance.Stop(); return Text("OK");
				case "NEXT": instance.NextTrack(); return Text("OK");
				case "PREVIOUS": instance.PreviousTrack(); return Text("OK");
				case "SEARCH": return Items(action, instance.SearchLibrary(args[0]));
				case "BROWSE":
					ArrayList values = new ArrayList();
					// args[0] names an item attribute; each distinct value is listed once, in
					// ordinal order.
					foreach (MBItem item in plugin.CachedItems)
						if (!values.Contains(item[args[0]]))
							values.Add(item[args[0]]);
					values.Sort(StringComparer.Ordinal);
					return List(action, (string[])values.ToArray(typeof(string)));
				case "ALBUM": return ListOrPlay(action, instance.GetTracksForAlbum(args[0]), args, 1);
				case "ARTISTALBUM": return ListOrPlay(action, instance.GetTracksForArtistAlbum(args[0], args[1]), args, 2);
				case "GENREALBUM": return ListOrPlay(action, instance.GetTracksForGenreAlbum(args[0], args[1]), args, 2);
				case "GENREARTISTALBUM": return ListOrPlay(action, instance.GetTracksForGenreArtistAlbum(args[0], args[1], args[2]), args, 3);
				case "PLAYLIST":
					if (args.Length > 1)
						return Result(instance.PlayLibrary(args[0], args.Length > 2 ? int.Parse(args[2]) : -1, Mode(args[1])), action);
					return Items(action, instance.GetPlaylist(args[0]).Items);
				case "PLAYLISTS": return List(action, instance.GetPlaylists());
				case "CURRENTPLAYLIST": return Items(action, instance.CurrentPlaylist);
				case "ITEM":
					MBItem found = instance.GetCurrentPlaylistItem(int.Parse(args[0]));
					return Items(action, found == null ? new MBItem[0] : new MBItem[] { found });
				case "REMOVE": instance.RemovePlaylistFile(int.Parse(args[0])); return Text("OK");
				case "PLAYFILE": return Result(instance.PlayFile(args[0], Mode(args[1]), args.Length > 2 ? int.Parse(args[2]) : 0), action);
				case "PLAYFILES":
					if (!(instance is FunctionPlayFileList))
						return Text("ERR\t" + plugin.Name + " cannot play a list of files");
					((FunctionPlayFileList)instance).PlayFiles(args);
					return Text("OK");
				case "USERPLAYLISTS":
					MBUserPlaylist[] playlists = instance.GetUserPlaylists();
					string[] names = new string[playlists.Length];
					for (int i = 0; i < playlists.Length; i++)
						names[i] = playlists[i].Name;
					return List(action, names);
				case "USERADD": instance.GetUserPlaylist(args[0], true).Add(ItemsByKey(args, 1), PlaylistAddPosition.End); return Text("OK");
				case "USERREMOVE": instance.GetUserPlaylist(args[0], false).Remove(ItemsByKey(args, 1)); return Text("OK");
				case "USERRENAME": instance.GetUserPlaylist(args[0], false).Name = args[1]; return Text("OK");
				case "COVER":
					MBItem current = instance.CurrentItem;
					// Without an argument, the large cover is used.
					string file = current == null ? null : current.GetAlbumCover(args.Length > 0 ? (ImageSize)Enum.Parse(typeof(ImageSize), args[0], true) : ImageSize.Large);
					// This reply is raw image bytes, not text; it is empty when there is no item
					// or no cover.
					return file == null ? new byte[0] : File.ReadAllBytes(file);
			}
			return null;
		}
	}
}
