using System;

namespace com.Jallalia.MediaBridge.Plugin
{
	/// <summary>
	/// One connection to a player: what a session reads, sets and runs. Positions are 0-based.
	/// </summary>
	public interface MBInstance
	{
		void Play();
		void Pause();
		void Stop();
		void NextTrack();
		void PreviousTrack();
		bool PlayState { get; set; }
		int Volume { get; set; }
		bool Mute { get; set; }
		int Balance { get; set; }
		bool ShuffleState { get; set; }
		bool ContinuousState { get; set; }
		/// <summary>
		/// A session reads and sets this as a whole number.
		/// </summary>
		long TrackPosition { get; set; }
		int PlaylistPosition { get; set; }
		MBItem CurrentItem { get; }
		int CurrentPlaylistLength { get; }
		MBItem[] CurrentPlaylist { get; }
		/// <summary>
		/// May give null; a session then answers with an empty list.
		/// </summary>
		MBItem GetCurrentPlaylistItem(int number);
		bool RemovePlaylistFile(int which);
		bool EQOn { get; set; }
		int EQBandCount { get; }
		int GetEQBand(int band);
		void SetEQBand(int band, int ival);
		MBItem[] SearchLibrary(string query);
		string[] GetPlaylists();
		MBPlaylist GetPlaylist(string name);
		MBPlaylist GetTracksForAlbum(string album);
		MBPlaylist GetTracksForArtistAlbum(string artist, string album);
		MBPlaylist GetTracksForGenreAlbum(string genre, string album);
		MBPlaylist GetTracksForGenreArtistAlbum(string genre, string artist, string album);
		/// <summary>
		/// A session passes 0 as param when the remote gives none.
		/// </summary>
		bool PlayFile(string path, PlayMode mode, int param);
		/// <summary>
		/// A session passes -1 as which when no item number is given.
		/// </summary>
		bool PlayLibrary(string path, int which, PlayMode mode);
		MBUserPlaylist[] GetUserPlaylists();
		MBUserPlaylist GetUserPlaylist(string name, bool create);
	}
}
