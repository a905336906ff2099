/*
 * Serves the host's playback, playlist, search, equalizer and custom-variable calls by forwarding
 * them to the iTunes COM application shared with the Plugin that created it. Host positions are
 * 0-based and iTunes play-order indexes start at 1, so each lookup adds or subtracts one. Edits to
 * what is playing go through the working playlist named by Plugin.NRPlaylistName. The filtering
 * methods narrow the library with an iTunes search and then keep only exact field matches.
 * CustomIdle reports the visualizer settings that have changed since its last poll, whether
 * CallCustomCommand or iTunes itself changed them.
 */
using System;
using com.Jallalia.MediaBridge.Plugin;
using System.Collections;
using System.Windows.Forms;

using MediaBridge = com.Jallalia.MediaBridge.Plugin;
using iTunesLib;

namespace com.Jallalia.MediaBridge.Plugin.iTunes
{
	public class PluginInstance : CachingPluginInstance, CustomHandler
	{
		iTunesApp iTunes;
		Plugin parent;

		public Plugin Parent
		{
			get {return parent; }
		}

	
		public iTunesApp iTunesApp
		{
			get {return iTunes; }
		}


		public bool IsNetRemotePlaylist
		{
			get {return iTunes.CurrentPlaylist.Name.Equals(Plugin.NRPlaylistName);  }
		}

		public override bool RemovePlaylistFile(int which)
		{
			IITPlaylist playlist = iTunesApp.CurrentPlaylist;
			IITUserPlaylist user = null;

			// If the host is not already on the working playlist, a new one is created holding a
			// copy of every current track, so the removal is made on the copy and not on the
			// original playlist.
			if(!playlist.Name.Equals(Plugin.NRPlaylistName))
			{
				// Create the netremote user playlist
				user = (IITUserPlaylist)iTunesApp.CreatePlaylist(Plugin.NRPlaylistName);

				IITTrackCollection tcs = playlist.Tracks;
				int count = tcs.Count ;

				for(int ix=1;ix<=count;ix++)
				{
					object tmp = tcs.get_ItemByPlayOrder(ix);
					user.AddTrack(ref tmp);
				}
			}
			else
			{

				user = (IITUserPlaylist)playlist;
			}

			IITTrackCollection tc = user.Tracks;
			// which is 0-based, so 2 removes the third track in play order; the method returns
			// false whether or not a track was found.
			IITTrack track = tc.get_ItemByPlayOrder(which+1);

			if( track!= null)
				track.Delete();

			return false;

		}

		public override MBUserPlaylist[] GetUserPlaylists()
		{ 
			IITPlaylistCollection  playlists = iTunes.LibrarySource.Playlists;
			int count = playlists.Count;

			ArrayList al = new ArrayList();

			for(int ix=0;ix<count;ix++)
			{
				IITPlaylist playlist = playlists.get_Item(ix+1);
				// Only playlists of user kind are returned; other kinds are skipped.
				if(playlist.Kind == ITPlaylistKind.ITPlaylistKindUser )
					al.Add(new UserPlaylist((IITUserPlaylist)playlist));
			} 

			MBUserPlaylist[] ret = new MBUserPlaylist[al.Count];
			al.CopyTo(ret);

			return ret;
		}

		public override MBUserPlaylist GetUserPlaylist(String name, bool create)
		{
			IITPlaylistCollection playlists = iTunes.LibrarySource.Playlists;
			IITPlaylist playlist = playlists.get_ItemByName(name);
			
			// A name found here that is not a user playlist gives null.
			if (playlist != null)
				return (playlist.Kind == ITPlaylistKind.ITPlaylistKindUser) ? new UserPlaylist((IITUserPlaylist)playlist) : null;
			else if (create)
				return new UserPlaylist((IITUserPlaylist)iTunes.CreatePlaylist(name));

			return null;
		}

		public override MBItem[] SearchLibrary(String query)
		{
			IITTrackCollection trackCollection = iTunes.LibraryPlaylist.Search(query, ITPlaylistSearchField.ITPlaylistSearchFieldAll);

			if (trackCollection == null) return new MBItem[0];
			
			int tracksIx;
			int trackCount;
	
			trackCount = trackCollection.Count;
			
			MBItem[] tracks = new MBItem[trackCount];
			
			for(tracksIx = 0; tracksIx < trackCount; tracksIx ++)
			{
				tracks[tracksIx] = new ITMediaItem(trackCollection.get_ItemByPlayOrder(tracksIx+1));
			}
			
			return tracks;
		}

		public override String[] GetPlaylists()
		{
		
			IITPlaylistCollection playlists = iTunes.LibrarySource.Playlists;
			int count = playlists.Count;

			String[] ret = new String[count];

			for(int ix=0;ix<count;ix++)
				ret[ix] = playlists.get_Item(ix+1).Name;
			
			return ret;
		}

		public override MBPlaylist GetPlaylist(string name)
		{
			IITPlaylistCollection playlists = iTunes.LibrarySource.Playlists;
			IITPlaylist playlist = playlists.get_ItemByName(name);

			// An unknown name gives an empty playlist instead of null, so callers can read Items
			// without a null check.
			if (playlist == null) return new PluginPlaylist(this, new ArrayList ()); 
		
			return (new PluginPlaylist(this, playlist));
		}


		public override MBPlaylist GetTracksForAlbum(string album)
		{
			IITTrackCollection trackCollection = null;
			
			// The iTunes album search is only a first cut, and the loop keeps exact matches. An
			// empty album scans the whole library and keeps only tracks that have no album,
			// because a null album is read as empty.
			if (album.Length > 0)
				trackCollection = iTunes.LibraryPlaylist.Search(album, ITPlaylistSearchField.ITPlaylistSearchFieldAlbums);
			else
				trackCollection = iTunes.LibraryPlaylist.Tracks;

			ArrayList al = new ArrayList();
			
			int count = (trackCollection == null) ? 0 : trackCollection.Count;
			for (int ix = 1; ix <= count; ix++)
			{
				IITTrack track = trackCollection.get_ItemByPlayOrder(ix);
				string tmpAlbum = track.Album;
				if (tmpAlbum == null) tmpAlbum = "";
				if (album == null || tmpAlbum.Equals(album))
					al.Add(new ITMediaItem(track));
			}

			return new PluginPlaylist(this, al);
		}
		
		public override MBPlaylist GetTracksForArtistAlbum(String artist, String album)
		{
			bool compilation = false;
			// "(Various)" is the value ITMediaItem reports for compilations; it becomes a match on
			// the compilation flag with no artist search, so the album search or the whole library
			// is scanned instead.
			if(artist.Equals("(Various)"))
			{
				artist=null;
				compilation=true;
			}

			IITTrackCollection trackCollection = null;
			if (artist != null && artist.Length > 0)
				trackCollection = iTunes.LibraryPlaylist.Search(artist, ITPlaylistSearchField.ITPlaylistSearchFieldArtists);
			else if (album != null && album.Length > 0)
				trackCollection = iTunes.LibraryPlaylist.Search(album, ITPlaylistSearchField.ITPlaylistSearchFieldAlbums);
			else 
				trackCollection = iTunes.LibraryPlaylist.Tracks;
			
			ArrayList al = new ArrayList();
			
			if (trackCollection != null)
			{
				int count = trackCollection.Count;
				for (int ix = 1; ix <= count; ix++)
				{
					IITTrack track = trackCollection.get_ItemByPlayOrder(ix);
					string tmpArtist = track.Artist;
					string tmpAlbum = track.Album;
					if (tmpArtist == null) tmpArtist = "";
					if (tmpAlbum == null) tmpAlbum = "";
				
				
					// A compilation request keeps compilation tracks whatever their artist;
					// otherwise the artist must match exactly, and a null album accepts any album.
					// For ("(Various)", "Hits") the albums are searched for "Hits", and only
					// compilation tracks whose album is exactly "Hits" are kept.
					if((compilation && track.Compilation) || tmpArtist.Equals(artist))
						if( album==null || tmpAlbum.Equals(album))
							al.Add(new ITMediaItem(track));
					
				}
			}

			return new PluginPlaylist(this, al);
		}

		public override MBPlaylist GetTracksForGenreArtistAlbum(String genre, String artist, String album)
		{
			bool compilation = false;
			if(artist.Equals("(Various)"))
			{
				artist=null;
				compilation=true;
			}
			IITTrackCollection trackCollection = null;
			if (album != null && album.Length > 0)
				trackCollection = iTunes.LibraryPlaylist.Search(album, ITPlaylistSearchField.ITPlaylistSearchFieldAlbums);
			else 
				trackCollection = iTunes.LibraryPlaylist.Tracks;
			
			ArrayList al = new ArrayList();
			
			int count = (trackCollection == null) ? 0 : trackCollection.Count;
			for (int ix = 1; ix <= count; ix++)
			{
				IITTrack track = trackCollection.get_ItemByPlayOrder(ix);
				
				string tmpGenre = track.Genre;
				string tmpAlbum = track.Album;
				string tmpArtist = track.Artist;

				
				if (tmpGenre == null) tmpGenre = "";
				if (tmpAlbum == null) tmpAlbum = "";
				if (tmpArtist == null) tmpArtist = "";
				

				// Genre must match exactly before the same artist and album rules as
				// GetTracksForArtistAlbum apply; with no album the whole library is scanned.
				if (tmpGenre.Equals(genre))
					if((compilation && track.Compilation) || tmpArtist.Equals(artist))
						if( album==null || tmpAlbum.Equals(album))
							al.Add(new ITMediaItem(track));
					
			}

			return new PluginPlaylist(this, al);
		}

		public override MBPlaylist GetTracksForGenreAlbum(String genre, String album)
		{
			IITTrackCollection trackCollection = null;
			if (album != null && album.Length > 0)
				trackCollection = iTunes.LibraryPlaylist.Search(album, ITPlaylistSearchField.ITPlaylistSearchFieldAlbums);
			else 
				trackCollection = iTunes.LibraryPlaylist.Tracks;
			
			ArrayList al = new ArrayList();
			
			int count = (trackCollection == null) ? 0 : trackCollection.Count;
			for (int ix = 1; ix <= count; ix++)
			{
				IITTrack track = trackCollection.get_ItemByPlayOrder(ix);
				string tmpGenre = track.Genre;
				string tmpAlbum = track.Album;
				
				if (tmpGenre == null) tmpGenre = "";
				if (tmpAlbum == null) tmpAlbum = "";
				
				// Genre must match exactly, and a null album accepts any album.
				if (tmpGenre.Equals(genre))
					if( album==null || tmpAlbum.Equals(album))
						al.Add(new ITMediaItem(track));
					
			}

			return new PluginPlaylist(this, al);

		}

		public override bool ContinuousState
		{
			get 
			{ 
				IITPlaylist pl = iTunes.CurrentPlaylist;
				
				if (pl != null)
					return (pl.SongRepeat == ITPlaylistRepeatMode.ITPlaylistRepeatModeOne);
				
				return false;
			}
			set 
			{
				iTunes.CurrentPlaylist.SongRepeat = value ? ITPlaylistRepeatMode.ITPlaylistRepeatModeOne : ITPlaylistRepeatMode.ITPlaylistRepeatModeOff;
			}
		}

		public override bool ShuffleState
		{
			get 
			{ 
				IITPlaylist pl = iTunes.CurrentPlaylist;
				
				if (pl != null)
					return pl.Shuffle;

				return false;
			}
			set 
			{
				
				iTunes.CurrentPlaylist.Shuffle = value;
			}
		}
	
		public PluginInstance(Plugin parent, iTunesApp iTunes)
		{
			this.parent = parent;
			this.iTunes = iTunes;
		}

		private ITMediaItem cur_item = null;
		public override MBItem CurrentItem
		{
			get 
			{ 
				IITTrack track = iTunes.CurrentTrack;
				if (track == null)
				{
					cur_item = null;
					return null;
				}
				// The same ITMediaItem is returned while the track's database ID stays the same; a
				// new one is built only when the track changes.
				if (cur_item == null)
				{
					cur_item = new ITMediaItem(track);
					return cur_item;
				}
				String id = Convert.ToString(track.TrackDatabaseID);
				String currId = cur_item.UniqueKey;
				if (!id.Equals(currId))
					cur_item = new ITMediaItem(track);
				return cur_item;
			}
		}
		
		public override int CurrentPlaylistLength
		{
			get 
			{ 
				IITPlaylist pl = iTunes.CurrentPlaylist;
				if (pl == null) return 0;
				return pl.Tracks.Count;
			}
		}

		public override MBItem[] CurrentPlaylist
		{
			get 
			{ 
				IITPlaylist pl = iTunes.CurrentPlaylist;

				if (pl == null) return new MBItem[0];

				IITTrackCollection tc = pl.Tracks;

				int len = tc.Count;
				// The array is created as ITMediaItem[] and returned as MBItem[], with each entry
				// taken by 1-based play order.
				MBItem[] tracks = new ITMediaItem[len];

				for(int ix=0; ix < len; ix++)
					tracks[ix] = (new ITMediaItem(tc.get_ItemByPlayOrder(ix+1)));

				return tracks;
			}
		}
		public override MBItem GetCurrentPlaylistItem(int number)
		{
			IITTrackCollection tc = iTunes.CurrentPlaylist.Tracks;
			int count = tc.Count;

			
			// Out-of-range positions give null instead of throwing.
			if(number>=0 && number < count)
				return (new ITMediaItem(tc.get_ItemByPlayOrder(number+1)));
			
			return null;
		}
      
		public override long TrackPosition
		{
			get 
			{ 
				try
				{
					return iTunes.PlayerPosition; 
				}
				catch(Exception)
				{
					// Any COM failure while reading the position is reported as 0.
					return 0;
				}
			}
			set 
			{
				iTunes.PlayerPosition = (int)value;
			}
		}

		public override int PlaylistPosition
		{
			get 
			{
				IITTrack track = iTunes.CurrentTrack;
				// No current track reports 0, the same as the first track; otherwise the 1-based
				// play-order index is shifted to 0-based.
				if (track == null) return 0;
				int ix = track.PlayOrderIndex;
				return ix-1;
			}
			set 
			{
				IITTrackCollection tc = iTunes.CurrentPlaylist.Tracks;
				// The 0-based position is shifted to play order; a missing track leaves playback
				// unchanged.
				IITTrack track = tc.get_ItemByPlayOrder(value+1);
			
				if (track != null)
					track.Play();
			}
		}
			
		public override bool PlayState
		{
			get 
			{
				return (iTunes.PlayerState == ITPlayerState.ITPlayerStatePlaying);
			}
			set 
			{
				if (value) iTunes.Play(); else iTunes.Pause();
			}
		}
	

		public override void Play()
		{
			iTunes.Play();
		}

		public override void Pause()
		{
			iTunes.Pause();
		}

		public override void Stop()
		{
			iTunes.Stop();
		}

		public override int Volume
		{
			get 
  			{
				return iTunes.SoundVolume;
			}
			set 
			{
				iTunes.SoundVolume = value;
			}
		}

		public override bool Mute
		{
			get
			{
				return iTunes.Mute;
			}
			set 
			{
				iTunes.Mute = value;
			}
		}

		public override void NextTrack()
		{
			iTunes.NextTrack();
		}

		public override void PreviousTrack()
		{
			iTunes.PreviousTrack();
		}

		public override bool EQOn
		{
			get 
			{
				return iTunes.EQEnabled;
			}
			set 
			{
				iTunes.EQEnabled = value;
			}
		}

		public override int GetEQBand(int band)
		{
			IITEQPreset preset = iTunes.CurrentEQPreset;
			double val = 0;
			switch (band)
			{
				case 0:
					val = preset.Preamp;
					break;
				case 1:
					val = preset.Band1;
					break;
				case 2:
					val = preset.Band2;
					break;
				case 3:
					val = preset.Band3;
					break;
				case 4:
					val = preset.Band4;
					break;
				case 5:
					val = preset.Band5;
					break;
				case 6:
					val = preset.Band6;
					break;
				case 7:
					val = preset.Band7;
					break;
				case 8:
					val = preset.Band8;
					break;
				case 9:
					val = preset.Band9;
					break;
				case 10:
					val = preset.Band10;
					break;
			}
			// Band 0 is the preamp and 1 to 10 are the bands, which is why EQBandCount is 11; an
			// unknown band reads as 0. The gain is scaled by 100/12 and rounded, so 6 gives 50 and
			// -12 gives -100.
			return (int)Math.Round(((val * 100)/12.0));
		}

		public override void SetEQBand(int band, int ival)
		{
			IITEQPreset preset = iTunes.CurrentEQPreset;
			// A preset that cannot be modified is left unchanged, and the call returns without
			// error.
			if (!preset.Modifiable) return;
			// The inverse of GetEQBand's scaling: 50 becomes 6.0 and -100 becomes -12.0; bands
			// outside 0 to 10 are ignored.
			double val = (ival * 12)/100.0;
			switch (band)
			{
				case 0:
					preset.Preamp = val;
					break;
				case 1:
					preset.Band1 = val;
					break;
				case 2:
					preset.Band2 = val;
					break;
				case 3:
					preset.Band3 = val;
					break;
				case 4:
					preset.Band4 = val;
					break;
				case 5:
					preset.Band5 = val;
					break;
				case 6:
					preset.Band6 = val;
					break;
				case 7:
					preset.Band7 = val;
					break;
				case 8:
					preset.Band8 = val;
					break;
				case 9:
					preset.Band9 = val;
					break;
				case 10:
					preset.Band10 = val;
					break;
			}
		}

		public override int EQBandCount
		{
			get
			{
				return 11;
			}
		}

		/// <summary>
		/// Last visual settings reported by CustomIdle, as "1" or "0"; they start empty, so the
		/// first poll reports both.
		/// </summary>
		String cur_visualsEnabled = "";
		String cur_visualsFullScreen = "";
		public void CallCustomCommand(CustomCommand command)
		{
			// "S" sets a setting from Parameters[1], where "1" means on and anything else means
			// off; "X" with "TOGGLE" flips the setting named in Parameters[1]. Other commands and
			// names are ignored.
			if (command.CommandName.Equals("S")) 
			{
				switch (command.Parameters[0])
				{
					case "MP.ShowVisualizations":
						iTunes.VisualsEnabled = command.Parameters[1].Equals("1");
						break;
					case "MP.VisualizationsFullScreen":
						iTunes.FullScreenVisuals = command.Parameters[1].Equals("1");
						break;

				}
			}
			else if (command.CommandName.Equals("X")) 
			{
				if (command.Parameters[0].Equals("TOGGLE"))
				{
					switch (command.Parameters[1])
					{
						case "ShowVisualizations":
							iTunes.VisualsEnabled = !iTunes.VisualsEnabled;
							break;
						case "VisualizationsFullScreen":
							iTunes.FullScreenVisuals = !iTunes.FullScreenVisuals;
							break;
					}
				}
			}
			
			
		}

		public CustomVariable[] CustomIdle() 
		{
			String enabledVisuals = iTunes.VisualsEnabled ? "1" : "0";
			String fullScreenVisuals = iTunes.FullScreenVisuals ? "1" : "0";

			ArrayList al = new ArrayList ();

			// A setting is added only when it differs from the value last reported, so an
			// unchanged state yields an empty array.
			if (!enabledVisuals.Equals(cur_visualsEnabled))
			{
				cur_visualsEnabled = enabledVisuals;
				al.Add(new CustomVariable("MP.ShowVisualizations", cur_visualsEnabled ));
			}

			if (!fullScreenVisuals.Equals(cur_visualsFullScreen))
			{
				cur_visualsFullScreen = fullScreenVisuals;
				al.Add(new CustomVariable("MP.VisualizationsFullScreen", cur_visualsFullScreen));
			}	
			
			

			CustomVariable[] ret = new CustomVariable[al.Count];
			al.CopyTo(ret,0);
			return ret;
		}
	}
}
