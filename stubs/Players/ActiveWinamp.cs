using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using MediaBridge.Stubs;

// Stand-in for Winamp's COM object model (ActiveWinamp): an in-memory Winamp over the track list
// of MEDIABRIDGE_LIBRARY, with the members the WinAmp plugin calls. Starting it opens a
// "Winamp v1.x" window in the user32 stand-in when none is open. Positions and query results
// are indexed from 1, as Winamp's are.
namespace ActiveWinamp
{
	public class Application
	{
		internal List<MediaItem> items = new List<MediaItem>();
		int lastId;

		public Playlist Playlist;
		public MediaLibrary MediaLibrary;
		/// <summary>
		/// 0 stopped, 1 playing, 3 paused.
		/// </summary>
		public int PlayState;
		/// <summary>
		/// Milliseconds into the playing track.
		/// </summary>
		public int Position;
		public int Volume = 255;
		public int Panning;
		public bool Repeat, Shuffle;

		public Application()
		{
			if (Windows.FindWindow("Winamp v1.x", null) == IntPtr.Zero)
				Windows.OpenWindow("Winamp v1.x", "Winamp");
			Playlist = new Playlist(this);
			MediaLibrary = new MediaLibrary();
			foreach (LibraryTrack track in LibraryTrack.Load())
				MediaLibrary.items.Add(new MediaItem(this, track));
			lastId = MediaLibrary.items.Count;
		}

		public void Play()
		{
			if (Playlist.Count > 0)
				PlayState = 1;
		}

		/// <summary>
		/// Pauses while playing and resumes while paused.
		/// </summary>
		public void Pause()
		{
			if (PlayState != 0)
				PlayState = PlayState == 1 ? 3 : 1;
		}

		public void StopPlayback()
		{
			PlayState = 0;
			Position = 0;
		}

		public void Skip()
		{
			if (Playlist.Position < Playlist.Count)
				Playlist.Position++;
			Position = 0;
		}

		public void Previous()
		{
			if (Playlist.Position > 1)
				Playlist.Position--;
			Position = 0;
		}

		/// <summary>
		/// A file outside the library, as an item that is not in the playlist yet.
		/// </summary>
		public MediaItem LoadItem(ref string path)
		{
			LibraryTrack track = new LibraryTrack();
			track.Id = ++lastId;
			track.Location = path;
			track.Name = Path.GetFileNameWithoutExtension(path);
			track.Artist = track.Album = track.Genre = "";
			return new MediaItem(this, track);
		}
	}

	public class ApplicationClass : Application
	{
	}

	public class Playlist
	{
		Application app;
		int position = 1;

		internal Playlist(Application app)
		{
			this.app = app;
		}

		public object this[int index]
		{
			get { return app.items[index - 1]; }
		}

		public int Count
		{
			get { return app.items.Count; }
		}

		public int Position
		{
			get { return position; }
			set { position = value; }
		}

		public void Clear()
		{
			app.items.Clear();
			position = 1;
		}

		public void DeleteIndex(int index)
		{
			app.items.RemoveAt(index - 1);
			if (index < position)
				position--;
		}
	}

	public class MediaLibrary
	{
		internal List<MediaItem> items = new List<MediaItem>();

		/// <summary>
		/// The items that match the query text, in an array indexed from 1. The text is
		/// "field = "value"" (the whole field) or "field has "value"" (part of it), joined by
		/// and and or, and binds and before or; empty matches everything.
		/// </summary>
		public object RunQueryArray(string query)
		{
			List<MediaItem> found = items.FindAll(item => Matches(item, query));
			Array result = Array.CreateInstance(typeof(MediaItem), new int[] { found.Count }, new int[] { 1 });
			for (int i = 0; i < found.Count; i++)
				result.SetValue(found[i], i + 1);
			return result;
		}

		static bool Matches(MediaItem item, string query)
		{
			MatchCollection tokens = Regex.Matches(query, "\"[^\"]*\"|\\S+");
			if (tokens.Count == 0)
				return true;
			bool any = false, all = true;
			for (int i = 0; i + 2 < tokens.Count; i += 4)
			{
				string actual = item.Field(tokens[i].Value) ?? "";
				string value = tokens[i + 2].Value.Trim('"');
				if (tokens[i + 1].Value == "=")
					all &= actual.Equals(value, StringComparison.OrdinalIgnoreCase);
				else
					all &= actual.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
				if (i + 3 >= tokens.Count || tokens[i + 3].Value.ToLowerInvariant() == "or")
				{
					any |= all;
					all = true;
				}
			}
			return any;
		}

		public MediaItem GetItem(string filename)
		{
			return items.Find(item => item.Filename == filename);
		}
	}

	public class MediaItem
	{
		Application app;
		LibraryTrack track;

		internal MediaItem(Application app, LibraryTrack track)
		{
			this.app = app;
			this.track = track;
		}

		public int DbIndex { get { return track.Id; } }
		public string Filename { get { return track.Location; } }
		public string Title { get { return track.Name; } }
		public string Artist { get { return track.Artist; } }
		public string Album { get { return track.Album; } }
		public string Genre { get { return track.Genre; } }
		public int Track { get { return track.TrackNumber; } }
		public int Length { get { return track.Duration; } }

		public int Rating
		{
			get { return track.Rating; }
			set { track.Rating = value; }
		}

		internal string Field(string name)
		{
			switch (name.ToLowerInvariant())
			{
				case "title": return Title;
				case "artist": return Artist;
				case "album": return Album;
				case "genre": return Genre;
				case "filename": return Filename;
			}
			return null;
		}

		/// <summary>
		/// Adds the item at the end of the playlist.
		/// </summary>
		public void Enqueue()
		{
			app.items.Add(this);
		}

		/// <summary>
		/// Inserts the item before the 0-based index; the playing item keeps playing.
		/// </summary>
		public void Insert(int index)
		{
			index = Math.Max(0, Math.Min(index, app.items.Count));
			app.items.Insert(index, this);
			if (index < app.Playlist.Position && app.items.Count > 1)
				app.Playlist.Position++;
		}
	}
}
