using System;
using System.Collections.Generic;
using System.IO;
using MediaBridge.Stubs;

// Stand-in for Windows Media Player's object model (WMPLib): an in-memory player over the track
// list of MEDIABRIDGE_LIBRARY, with the members the Windows Media Player plugin calls. Item
// attributes go by WMP's names (Author, WM/AlbumTitle, WM/Genre, WM/TrackNumber, WM/Year,
// UserRating); playlist indexes start at 0.
namespace WMPLib
{
	public enum WMPPlayState { wmppsUndefined, wmppsStopped, wmppsPaused, wmppsPlaying }

	public class IWMPPlayer4
	{
		internal List<IWMPMedia> library = new List<IWMPMedia>();
		internal List<IWMPPlaylist> playlists = new List<IWMPPlaylist>();
		internal IWMPPlaylist playing = new IWMPPlaylist("Now Playing");
		internal IWMPMedia current;

		public IWMPControls controls;
		public IWMPSettings settings = new IWMPSettings();
		public IWMPMediaCollection mediaCollection;
		public IWMPPlaylistCollection playlistCollection;
		public WMPPlayState playState;

		public IWMPPlayer4()
		{
			controls = new IWMPControls(this);
			mediaCollection = new IWMPMediaCollection(this);
			playlistCollection = new IWMPPlaylistCollection(this);
			foreach (LibraryTrack track in LibraryTrack.Load())
			{
				IWMPMedia media = new IWMPMedia(track);
				library.Add(media);
				foreach (string name in track.Playlists)
				{
					IWMPPlaylist playlist = playlists.Find(p => p.name == name);
					if (playlist == null)
						playlists.Add(playlist = new IWMPPlaylist(name));
					playlist.appendItem(media);
				}
			}
		}

		/// <summary>
		/// Setting it stops playback and points at its first item.
		/// </summary>
		public IWMPPlaylist currentPlaylist
		{
			get { return playing; }
			set
			{
				playing = value;
				current = value.count > 0 ? value.get_Item(0) : null;
				playState = WMPPlayState.wmppsStopped;
			}
		}

		public IWMPMedia currentMedia
		{
			get { return playing.items.Contains(current) ? current : null; }
		}

		/// <summary>
		/// The library's item for url, or a new item for a file outside it.
		/// </summary>
		public IWMPMedia newMedia(string url)
		{
			IWMPMedia media = library.Find(m => m.sourceURL == url);
			if (media != null)
				return media;
			LibraryTrack track = new LibraryTrack();
			track.Location = url;
			track.Name = Path.GetFileNameWithoutExtension(url);
			track.Artist = track.Album = track.Genre = "";
			return new IWMPMedia(track);
		}

		/// <summary>
		/// url is ignored here, unlike Windows Media Player, which loads the playlist file that a
		/// non-empty url names.
		/// </summary>
		public IWMPPlaylist newPlaylist(string name, string url)
		{
			return new IWMPPlaylist(name);
		}

		public void close()
		{
			controls.stop();
			playState = WMPPlayState.wmppsUndefined;
		}
	}

	public class WindowsMediaPlayer : IWMPPlayer4
	{
	}

	public class IWMPControls
	{
		IWMPPlayer4 player;
		public double currentPosition;

		internal IWMPControls(IWMPPlayer4 player)
		{
			this.player = player;
		}

		public void play()
		{
			if (player.currentMedia == null && player.playing.count > 0)
				player.current = player.playing.get_Item(0);
			if (player.currentMedia != null)
				player.playState = WMPPlayState.wmppsPlaying;
		}

		public void pause()
		{
			if (player.playState == WMPPlayState.wmppsPlaying)
				player.playState = WMPPlayState.wmppsPaused;
		}

		public void stop()
		{
			player.playState = WMPPlayState.wmppsStopped;
			currentPosition = 0;
		}

		void Skip(int by)
		{
			int index = player.playing.items.IndexOf(player.current) + by;
			if (index >= 0 && index < player.playing.count)
				player.current = player.playing.get_Item(index);
			currentPosition = 0;
		}

		public void next()
		{
			Skip(1);
		}

		public void previous()
		{
			Skip(-1);
		}

		/// <summary>
		/// Plays an item of the current playlist.
		/// </summary>
		public void playItem(IWMPMedia media)
		{
			player.current = media;
			currentPosition = 0;
			play();
		}
	}

	public class IWMPSettings
	{
		Dictionary<string, bool> modes = new Dictionary<string, bool>();
		public int volume = 50;
		public int balance;
		public bool mute;

		public bool getMode(string mode)
		{
			return modes.ContainsKey(mode) && modes[mode];
		}

		public void setMode(string mode, bool value)
		{
			modes[mode] = value;
		}
	}

	public class IWMPMedia
	{
		LibraryTrack track;

		internal IWMPMedia(LibraryTrack track)
		{
			this.track = track;
		}

		public string name { get { return track.Name; } }
		public string sourceURL { get { return track.Location; } }
		public double duration { get { return track.Duration; } }

		public string getItemInfo(string attribute)
		{
			switch (attribute)
			{
				case "Author": return track.Artist;
				case "WM/AlbumTitle": return track.Album;
				case "WM/Genre": return track.Genre;
				case "WM/TrackNumber": return Convert.ToString(track.TrackNumber);
				case "WM/Year": return Convert.ToString(track.Year);
				case "UserRating": return Convert.ToString(track.Rating);
			}
			return "";
		}

		/// <summary>
		/// Only UserRating is stored here; Windows Media Player also writes other attributes that
		/// are not read-only.
		/// </summary>
		public void setItemInfo(string attribute, string value)
		{
			if (attribute == "UserRating")
				track.Rating = int.Parse(value);
		}
	}

	public class IWMPPlaylist
	{
		internal List<IWMPMedia> items = new List<IWMPMedia>();
		public string name;

		internal IWMPPlaylist(string name)
		{
			this.name = name;
		}

		public int count
		{
			get { return items.Count; }
		}

		public IWMPMedia get_Item(int index)
		{
			return items[index];
		}

		public void appendItem(IWMPMedia media)
		{
			items.Add(media);
		}

		public void insertItem(int index, IWMPMedia media)
		{
			items.Insert(Math.Min(index, items.Count), media);
		}

		public void removeItem(IWMPMedia media)
		{
			items.Remove(media);
		}
	}

	public class IWMPMediaCollection
	{
		IWMPPlayer4 player;

		internal IWMPMediaCollection(IWMPPlayer4 player)
		{
			this.player = player;
		}

		public IWMPPlaylist getAll()
		{
			IWMPPlaylist all = new IWMPPlaylist("All Music");
			all.items.AddRange(player.library);
			return all;
		}

		public IWMPPlaylist getByAttribute(string attribute, string value)
		{
			IWMPPlaylist found = new IWMPPlaylist(value);
			found.items.AddRange(player.library.FindAll(m => m.getItemInfo(attribute) == value));
			return found;
		}
	}

	public class IWMPPlaylistCollection
	{
		IWMPPlayer4 player;

		internal IWMPPlaylistCollection(IWMPPlayer4 player)
		{
			this.player = player;
		}

		public IWMPPlaylistArray getAll()
		{
			return new IWMPPlaylistArray(player.playlists);
		}

		public IWMPPlaylistArray getByName(string name)
		{
			return new IWMPPlaylistArray(player.playlists.FindAll(p => p.name == name));
		}
	}

	public class IWMPPlaylistArray
	{
		List<IWMPPlaylist> playlists;

		internal IWMPPlaylistArray(List<IWMPPlaylist> playlists)
		{
			this.playlists = playlists;
		}

		public int count
		{
			get { return playlists.Count; }
		}

		public IWMPPlaylist Item(int index)
		{
			return playlists[index];
		}
	}
}
