using System;
using System.IO;

namespace com.Jallalia.MediaBridge.Plugin
{
	/// <summary>
	/// The controls every player overrides, and defaults for those some players lack.
	/// </summary>
	public abstract class CachingPluginInstance : MBInstance
	{
		/// <summary>
		/// The folder that album covers are saved in; created when missing.
		/// </summary>
		public static string ImageCacheDirectory
		{
			get
			{
				// The folder sits under the user's temp path, so the system may clear it.
				string dir = Path.Combine(Path.GetTempPath(), "MediaBridgeCovers");
				// CreateDirectory does nothing for a folder that exists, so each read makes sure
				// the folder is there.
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public abstract void Play();
		public abstract void Pause();
		public abstract void Stop();
		public abstract void NextTrack();
		public abstract void PreviousTrack();
		public abstract bool PlayState { get; set; }
		public abstract int Volume { get; set; }
		public abstract bool Mute { get; set; }
		public abstract bool ShuffleState { get; set; }
		public abstract bool ContinuousState { get; set; }
		public abstract long TrackPosition { get; set; }
		public abstract int PlaylistPosition { get; set; }
		public abstract MBItem CurrentItem { get; }
		public abstract int CurrentPlaylistLength { get; }
		public abstract MBItem[] CurrentPlaylist { get; }
		public abstract MBItem GetCurrentPlaylistItem(int number);
		public abstract bool RemovePlaylistFile(int which);
		public abstract MBItem[] SearchLibrary(string query);
		public abstract string[] GetPlaylists();
		public abstract MBPlaylist GetPlaylist(string name);
		public abstract MBPlaylist GetTracksForAlbum(string album);
		public abstract MBPlaylist GetTracksForArtistAlbum(string artist, string album);
		public abstract MBPlaylist GetTracksForGenreAlbum(string genre, string album);
		public abstract MBPlaylist GetTracksForGenreArtistAlbum(string genre, string artist, string album);

		/// <summary>
		/// A player without balance reads 0, and sets are ignored.
		/// </summary>
		public virtual int Balance
		{
			get { return 0; }
			set { }
		}

		public virtual bool EQOn
		{
			get { return false; }
			set { }
		}

		/// <summary>
		/// With no bands, a session reports only MP.EQ and no MP.EQ.n variables.
		/// </summary>
		public virtual int EQBandCount
		{
			get { return 0; }
		}

		public virtual int GetEQBand(int band)
		{
			return 0;
		}

		public virtual void SetEQBand(int band, int ival)
		{
		}

		/// <summary>
		/// Players that cannot play a file report false, which a session answers with "PLAYFILE
		/// failed".
		/// </summary>
		public virtual bool PlayFile(string path, PlayMode mode, int param)
		{
			return false;
		}

		/// <summary>
		/// Plays the playlist named path; false when there is none.
		/// </summary>
		public virtual bool PlayLibrary(string path, int which, PlayMode mode)
		{
			MBPlaylist playlist = GetPlaylist(path);
			if (playlist == null)
				return false;
			// which is passed on as given; a session sends -1 when the remote names no item.
			return playlist.Play(mode, which);
		}

		/// <summary>
		/// An empty array, not null, so a USERPLAYLISTS listing has no rows.
		/// </summary>
		public virtual MBUserPlaylist[] GetUserPlaylists()
		{
			return new MBUserPlaylist[0];
		}

		public virtual MBUserPlaylist GetUserPlaylist(string name, bool create)
		{
			return null;
		}
	}
}
