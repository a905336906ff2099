/*
 * Adapts the host's plugin instance to Windows Media Player: library queries filter the player's
 * media collection or its named playlists into PluginPlaylist objects, and playback calls go
 * straight to the player's controls and settings. Each playlist result passes through Select and
 * NewPlaylist, and PluginPlaylist.Play and PlayFile come back through AddToPlaylist, which edits
 * the player's current playlist. Text search reads the parent plugin's cached items instead of
 * querying the player. Positions are 0-based indices into the current playlist.
 */
using System;
using System.Collections;
using WMPLib;

namespace com.Jallalia.MediaBridge.Plugin.WMP
{
	public class PluginInstance : CachingPluginInstance
	{
		/// <summary>
		/// Source of CachedItems for SearchLibrary.
		/// </summary>
		Plugin parent;
		protected IWMPPlayer4 player;

		public PluginInstance(Plugin parent, IWMPPlayer4 player)
		{
			this.parent = parent;
			this.player = player;
		}

		/// <summary>
		/// Every list of items this instance hands out is made here.
		/// </summary>
		public virtual MBPlaylist NewPlaylist(IWMPMedia[] media)
		{
			return new PluginPlaylist(this, player, media);
		}

		/// <summary>
		/// NewPlaylist plays the items as a new current playlist; the others add them to the
		/// current one at the end, at the front, or after the playing item.
		/// </summary>
		public bool AddToPlaylist(IWMPMedia[] media, PlayMode mode)
		{
			IWMPPlaylist playlist = player.currentPlaylist;
			// Next inserts after the playing item; with nothing playing PlaylistPosition is -1, so
			// at becomes 0 and the items go to the front. Example: item 3 playing and two items
			// given, they land at 4 and 5.
			int at = (mode == PlayMode.Next) ? PlaylistPosition + 1 : 0;
			// Only NewPlaylist swaps in a fresh list; Append, Next and any other mode edit the
			// current one.
			if (mode == PlayMode.NewPlaylist)
				playlist = player.newPlaylist("MediaBridge", "");
			for (int ix = 0; ix < media.Length; ix++)
			{
				// Inserting at at + ix keeps the given order; for the front mode at is 0, so the
				// items come before everything already queued.
				if (mode == PlayMode.NewPlaylist || mode == PlayMode.Append)
					playlist.appendItem(media[ix]);
				else
					playlist.insertItem(at + ix, media[ix]);
			}
			if (mode == PlayMode.NewPlaylist)
			{
				// The new list is only made here; it becomes current before play so play starts on
				// it.
				player.currentPlaylist = playlist;
				player.controls.play();
			}
			return true;
		}

		/// <summary>
		/// The items of a player playlist whose attributes equal the given values; a null value
		/// matches anything.
		/// </summary>
		MBPlaylist Select(IWMPPlaylist from, string genre, string artist, string album)
		{
			ArrayList found = new ArrayList();
			for (int ix = 0; ix < from.count; ix++)
			{
				IWMPMedia media = from.get_Item(ix);
				// C# string == compares values, so an item whose attribute differs only in case
				// does not match.
				if ((genre == null || media.getItemInfo("WM/Genre") == genre) &&
					(artist == null || media.getItemInfo("Author") == artist) &&
					(album == null || media.getItemInfo("WM/AlbumTitle") == album))
					found.Add(media);
			}
			return NewPlaylist((IWMPMedia[])found.ToArray(typeof(IWMPMedia)));
		}

		public override MBItem[] SearchLibrary(string query)
		{
			ArrayList found = new ArrayList();
			// Lower-casing both sides makes the match case-insensitive; the tab separators keep a
			// query from matching across two fields unless it contains a tab itself.
			query = query.ToLower();
			foreach (MediaItem item in parent.CachedItems)
				if ((item.Name + "\t" + item.Artist + "\t" + item.Album + "\t" + item["Genre"]).ToLower().Contains(query))
					found.Add(item);
			return (MBItem[])found.ToArray(typeof(MBItem));
		}

		public override string[] GetPlaylists()
		{
			IWMPPlaylistArray playlists = player.playlistCollection.getAll();
			string[] names = new string[playlists.count];
			for (int ix = 0; ix < names.Length; ix++)
				names[ix] = playlists.Item(ix).name;
			return names;
		}

		public override MBPlaylist GetPlaylist(string name)
		{
			IWMPPlaylistArray playlists = player.playlistCollection.getByName(name);
			// An unknown name gives null; when several playlists share the name, the first one is
			// used.
			if (playlists.count == 0)
				return null;
			return Select(playlists.Item(0), null, null, null);
		}

		public override MBPlaylist GetTracksForAlbum(string album)
		{
			// getByAttribute already narrows to the album, so Select with all nulls just wraps
			// every item.
			return Select(player.mediaCollection.getByAttribute("WM/AlbumTitle", album), null, null, null);
		}

		public override MBPlaylist GetTracksForArtistAlbum(string artist, string album)
		{
			// Scans the whole collection, checking each item's attributes through COM.
			return Select(player.mediaCollection.getAll(), null, artist, album);
		}

		public override MBPlaylist GetTracksForGenreAlbum(string genre, string album)
		{
			return Select(player.mediaCollection.getAll(), genre, null, album);
		}

		public override MBPlaylist GetTracksForGenreArtistAlbum(string genre, string artist, string album)
		{
			return Select(player.mediaCollection.getAll(), genre, artist, album);
		}

		public override bool PlayFile(string path, PlayMode mode, int param)
		{
			return AddToPlaylist(new IWMPMedia[] { player.newMedia(path) }, mode);
		}

		public override void Play()
		{
			player.controls.play();
		}

		public override void Pause()
		{
			player.controls.pause();
		}

		public override void Stop()
		{
			player.controls.stop();
		}

		public override void NextTrack()
		{
			player.controls.next();
		}

		public override void PreviousTrack()
		{
			player.controls.previous();
		}

		public override bool PlayState
		{
			// Paused, stopped and buffering all read as false.
			get { return player.playState == WMPPlayState.wmppsPlaying; }
			set
			{
				if (value)
					player.controls.play();
				else
					player.controls.pause();
			}
		}

		public override int Volume
		{
			get { return player.settings.volume; }
			set { player.settings.volume = value; }
		}

		public override bool Mute
		{
			get { return player.settings.mute; }
			set { player.settings.mute = value; }
		}

		public override int Balance
		{
			get { return player.settings.balance; }
			set { player.settings.balance = value; }
		}

		public override bool ShuffleState
		{
			get { return player.settings.getMode("shuffle"); }
			set { player.settings.setMode("shuffle", value); }
		}

		public override bool ContinuousState
		{
			get { return player.settings.getMode("loop"); }
			set { player.settings.setMode("loop", value); }
		}

		/// <summary>
		/// Whole seconds into the playing item.
		/// </summary>
		public override long TrackPosition
		{
			// The player reports fractional seconds; the cast truncates, so 12.9 gives 12.
			get { return (long)player.controls.currentPosition; }
			set { player.controls.currentPosition = value; }
		}

		/// <summary>
		/// The playing item's index in the current playlist, -1 when nothing plays; setting it
		/// plays that item.
		/// </summary>
		public override int PlaylistPosition
		{
			get
			{
				IWMPMedia current = player.currentMedia;
				IWMPPlaylist playlist = player.currentPlaylist;
				// With nothing current the loop does not run and -1 is returned.
				for (int ix = 0; current != null && ix < playlist.count; ix++)
					if (playlist.get_Item(ix) == current)
						return ix;
				return -1;
			}
			// The value is not checked; it must be a valid index into the current playlist.
			set { player.controls.playItem(player.currentPlaylist.get_Item(value)); }
		}

		public override MBItem CurrentItem
		{
			get
			{
				IWMPMedia current = player.currentMedia;
				// A new wrapper on every read, holding the live player item.
				return current == null ? null : new MediaItem(current);
			}
		}

		public override int CurrentPlaylistLength
		{
			get { return player.currentPlaylist.count; }
		}

		public override MBItem[] CurrentPlaylist
		{
			get
			{
				IWMPPlaylist playlist = player.currentPlaylist;
				MBItem[] items = new MBItem[playlist.count];
				for (int ix = 0; ix < items.Length; ix++)
					items[ix] = new MediaItem(playlist.get_Item(ix));
				return items;
			}
		}

		public override MBItem GetCurrentPlaylistItem(int number)
		{
			IWMPPlaylist playlist = player.currentPlaylist;
			// Out-of-range numbers give null instead of an error.
			if (number >= 0 && number < playlist.count)
				return new MediaItem(playlist.get_Item(number));
			return null;
		}

		public override bool RemovePlaylistFile(int which)
		{
			IWMPPlaylist playlist = player.currentPlaylist;
			// which is not checked; it is a 0-based index into the current playlist.
			playlist.removeItem(playlist.get_Item(which));
			return true;
		}
	}
}
