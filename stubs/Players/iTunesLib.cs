using System;
using System.Collections.Generic;
using System.IO;
using MediaBridge.Stubs;

// Stand-in for iTunes' COM object model (iTunesLib): an in-memory iTunes over the track list of
// MEDIABRIDGE_LIBRARY, with the members the iTunes plugin calls. Starting it opens an "iTunes"
// window in the user32 stand-in when none is open; Quit closes it.
namespace iTunesLib
{
	public enum ITPlayerState { ITPlayerStateStopped, ITPlayerStatePlaying }
	public enum ITPlaylistKind { ITPlaylistKindLibrary, ITPlaylistKindUser }
	public enum ITPlaylistRepeatMode { ITPlaylistRepeatModeOff, ITPlaylistRepeatModeOne, ITPlaylistRepeatModeAll }
	public enum ITSourceKind { ITSourceKindUnknown, ITSourceKindLibrary }
	public enum ITArtworkFormat { ITArtworkFormatUnknown, ITArtworkFormatJPEG, ITArtworkFormatPNG, ITArtworkFormatBMP }
	public enum ITPlaylistSearchField { ITPlaylistSearchFieldAll, ITPlaylistSearchFieldAlbums, ITPlaylistSearchFieldArtists }

	public class iTunesApp
	{
		IntPtr window;
		IITPlaylist currentPlaylist;
		LibraryTrack currentTrack;

		public IITSource LibrarySource;
		public IITLibraryPlaylist LibraryPlaylist;
		public IITSourceCollection Sources;
		public IITBrowserWindow BrowserWindow = new IITBrowserWindow();
		public IITEQPreset CurrentEQPreset = new IITEQPreset();
		public ITPlayerState PlayerState;
		public int PlayerPosition;
		public int SoundVolume = 100;
		public bool Mute, EQEnabled, VisualsEnabled, FullScreenVisuals;

		public iTunesApp()
		{
			if (Windows.FindWindow(null, "iTunes") == IntPtr.Zero)
				window = Windows.OpenWindow("iTunes", "iTunes");
			LibrarySource = new IITSource("Library", ITSourceKind.ITSourceKindLibrary);
			Sources = new IITSourceCollection(LibrarySource);
			LibraryPlaylist = new IITLibraryPlaylist(this, LibraryTrack.Load());
			LibrarySource.Playlists.Add(LibraryPlaylist);
			foreach (LibraryTrack track in LibraryPlaylist.tracks)
				foreach (string name in track.Playlists)
				{
					IITUserPlaylist playlist = (IITUserPlaylist)(LibrarySource.Playlists.get_ItemByName(name) ?? CreatePlaylist(name));
					playlist.tracks.Add(track);
				}
			currentPlaylist = LibraryPlaylist;
		}

		public IITPlaylist CurrentPlaylist
		{
			get { return currentPlaylist; }
		}

		public IITTrack CurrentTrack
		{
			get { return currentTrack == null ? null : new IITFileOrCDTrack(currentTrack, currentPlaylist); }
		}

		public IITPlaylist CreatePlaylist(string name)
		{
			IITUserPlaylist playlist = new IITUserPlaylist(this, name);
			LibrarySource.Playlists.Add(playlist);
			return playlist;
		}

		internal void PlayTrack(IITPlaylist playlist, LibraryTrack track)
		{
			currentPlaylist = playlist;
			currentTrack = track;
			PlayerPosition = 0;
			PlayerState = ITPlayerState.ITPlayerStatePlaying;
		}

		public void Play()
		{
			if (currentTrack == null && currentPlaylist.tracks.Count > 0)
				currentTrack = currentPlaylist.tracks[0];
			if (currentTrack != null)
				PlayerState = ITPlayerState.ITPlayerStatePlaying;
		}

		public void Pause()
		{
			PlayerState = ITPlayerState.ITPlayerStateStopped;
		}

		public void Stop()
		{
			PlayerState = ITPlayerState.ITPlayerStateStopped;
			PlayerPosition = 0;
		}

		void Skip(int by)
		{
			int ix = currentPlaylist.tracks.IndexOf(currentTrack) + by;
			if (currentTrack != null && ix >= 0 && ix < currentPlaylist.tracks.Count)
				PlayTrack(currentPlaylist, currentPlaylist.tracks[ix]);
		}

		public void NextTrack()
		{
			Skip(1);
		}

		public void PreviousTrack()
		{
			Skip(-1);
		}

		public void Quit()
		{
			Windows.PostMessage(window, 16, UIntPtr.Zero, IntPtr.Zero);
		}
	}

	public class IITBrowserWindow
	{
		public bool Minimized;
	}

	public class IITEQPreset
	{
		public double Preamp, Band1, Band2, Band3, Band4, Band5, Band6, Band7, Band8, Band9, Band10;
		public bool Modifiable = true;
	}

	public class IITSource
	{
		public string Name;
		public ITSourceKind Kind;
		public IITPlaylistCollection Playlists = new IITPlaylistCollection();

		public IITSource(string name, ITSourceKind kind)
		{
			Name = name;
			Kind = kind;
		}
	}

	public class IITSourceCollection
	{
		IITSource[] sources;

		public IITSourceCollection(params IITSource[] sources)
		{
			this.sources = sources;
		}

		public int Count
		{
			get { return sources.Length; }
		}

		public IITSource this[int index]
		{
			get { return sources[index - 1]; }
		}
	}

	public class IITPlaylistCollection
	{
		internal List<IITPlaylist> playlists = new List<IITPlaylist>();

		internal void Add(IITPlaylist playlist)
		{
			playlists.Add(playlist);
		}

		public int Count
		{
			get { return playlists.Count; }
		}

		public IITPlaylist get_Item(int index)
		{
			return playlists[index - 1];
		}

		public IITPlaylist get_ItemByName(string name)
		{
			return playlists.Find(p => p.Name == name);
		}
	}

	public class IITPlaylist
	{
		static int lastId;
		internal iTunesApp app;
		internal List<LibraryTrack> tracks = new List<LibraryTrack>();

		public string Name;
		public int playlistID = ++lastId;
		public ITPlaylistKind Kind;
		public ITPlaylistRepeatMode SongRepeat;
		public bool Shuffle;

		public IITTrackCollection Tracks
		{
			get { return new IITTrackCollection(this, tracks); }
		}

		public void Delete()
		{
			app.LibrarySource.Playlists.playlists.Remove(this);
		}
	}

	public class IITUserPlaylist : IITPlaylist
	{
		internal IITUserPlaylist(iTunesApp app, string name)
		{
			this.app = app;
			Name = name;
			Kind = ITPlaylistKind.ITPlaylistKindUser;
		}

		/// <summary>
		/// Returns nothing here, unlike iTunes, which returns the added track.
		/// </summary>
		public void AddTrack(ref object track)
		{
			tracks.Add(((IITTrack)track).data);
		}
	}

	public class IITLibraryPlaylist : IITPlaylist
	{
		internal IITLibraryPlaylist(iTunesApp app, List<LibraryTrack> tracks)
		{
			this.app = app;
			this.tracks = tracks;
			Name = "Library";
			Kind = ITPlaylistKind.ITPlaylistKindLibrary;
		}

		/// <summary>
		/// Tracks whose searched fields hold the text, case-insensitive; null when none does.
		/// </summary>
		public IITTrackCollection Search(string text, ITPlaylistSearchField field)
		{
			text = text.ToLowerInvariant();
			List<LibraryTrack> found = tracks.FindAll(t =>
				(field != ITPlaylistSearchField.ITPlaylistSearchFieldArtists && t.Album.ToLowerInvariant().Contains(text)) ||
				(field != ITPlaylistSearchField.ITPlaylistSearchFieldAlbums && t.Artist.ToLowerInvariant().Contains(text)) ||
				(field == ITPlaylistSearchField.ITPlaylistSearchFieldAll && (t.Name + "\t" + t.Genre).ToLowerInvariant().Contains(text)));
			return found.Count == 0 ? null : new IITTrackCollection(this, found);
		}
	}

	public class IITTrackCollection
	{
		IITPlaylist playlist;
		List<LibraryTrack> tracks;

		internal IITTrackCollection(IITPlaylist playlist, List<LibraryTrack> tracks)
		{
			this.playlist = playlist;
			this.tracks = tracks;
		}

		public int Count
		{
			get { return tracks.Count; }
		}

		public IITTrack get_ItemByPlayOrder(int index)
		{
			if (index < 1 || index > tracks.Count)
				return null;
			return new IITFileOrCDTrack(tracks[index - 1], playlist);
		}
	}

	public class IITTrack
	{
		internal LibraryTrack data;
		IITPlaylist playlist;

		internal IITTrack(LibraryTrack data, IITPlaylist playlist)
		{
			this.data = data;
			this.playlist = playlist;
		}

		public string Name { get { return data.Name; } }
		public string Artist { get { return data.Artist; } }
		public string Album { get { return data.Album; } }
		public string Genre { get { return data.Genre; } }
		/// <summary>
		/// Always empty here, unlike iTunes, which gives the track's composer and comment.
		/// </summary>
		public string Composer { get { return ""; } }
		public string Comment { get { return ""; } }
		public int TrackNumber { get { return data.TrackNumber; } }
		public int Year { get { return data.Year; } }
		public bool Compilation { get { return data.Compilation; } }
		public int Duration { get { return data.Duration; } }
		public int TrackDatabaseID { get { return data.Id; } }
		public int PlayOrderIndex { get { return playlist.tracks.IndexOf(data) + 1; } }

		public int Rating
		{
			get { return data.Rating; }
			set { data.Rating = value; }
		}

		public IITArtworkCollection Artwork
		{
			get { return new IITArtworkCollection(data.Artwork); }
		}

		/// <summary>
		/// Removes the track from its playlist; from the library, it leaves every playlist.
		/// </summary>
		public void Delete()
		{
			if (playlist.Kind == ITPlaylistKind.ITPlaylistKindLibrary)
				foreach (IITPlaylist p in playlist.app.LibrarySource.Playlists.playlists)
					p.tracks.Remove(data);
			else
				playlist.tracks.Remove(data);
		}

		public void Play()
		{
			playlist.app.PlayTrack(playlist, data);
		}
	}

	public class IITFileOrCDTrack : IITTrack
	{
		internal IITFileOrCDTrack(LibraryTrack data, IITPlaylist playlist) : base(data, playlist)
		{
		}

		public string Location { get { return data.Location; } }
	}

	public class IITArtworkCollection
	{
		string file;

		internal IITArtworkCollection(string file)
		{
			this.file = file;
		}

		public int Count
		{
			get { return string.IsNullOrEmpty(file) ? 0 : 1; }
		}

		public IITArtwork this[int index]
		{
			// Every index gives the one artwork here; iTunes gives the artwork at that 1-based
			// index.
			get { return new IITArtwork(file); }
		}
	}

	public class IITArtwork
	{
		string file;

		internal IITArtwork(string file)
		{
			this.file = file;
		}

		public ITArtworkFormat Format
		{
			get
			{
				switch (Path.GetExtension(file).ToLowerInvariant())
				{
					case ".jpg": return ITArtworkFormat.ITArtworkFormatJPEG;
					case ".png": return ITArtworkFormat.ITArtworkFormatPNG;
					case ".bmp": return ITArtworkFormat.ITArtworkFormatBMP;
				}
				return ITArtworkFormat.ITArtworkFormatUnknown;
			}
		}

		public void SaveArtworkToFile(string path)
		{
			File.Copy(file, path, true);
		}
	}
}
