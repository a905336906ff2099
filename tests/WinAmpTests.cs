using System;
using System.IO;
using com.Jallalia.MediaBridge.Plugin;
using com.Jallalia.MediaBridge.Plugin.WinAmp;
using MediaBridge.Stubs;
using Xunit;
using static com.Jallalia.MediaBridge.Tests.TestLibrary;
using PlayerPlugin = com.Jallalia.MediaBridge.Plugin.WinAmp.Plugin;

namespace com.Jallalia.MediaBridge.Tests
{
	/// <summary>
	/// xUnit builds a new instance for every test and calls Dispose afterwards, so each test starts
	/// a new player and library.
	/// </summary>
	public class WinAmpTests : IDisposable
	{
		PlayerPlugin plugin = new PlayerPlugin();
		PluginInstance instance;
		ActiveWinamp.Application winamp;

		public WinAmpTests()
		{
			TestLibrary.Write();
			plugin.ShouldHidePlayer = true;
			plugin.Initialize(TestLibrary.Form());
			instance = (PluginInstance)plugin.CreateInstance();
			winamp = instance.WinAmp;
		}

		public void Dispose()
		{
			plugin.Uninitialize();
		}

		void Queue(string album)
		{
			instance.GetTracksForAlbum(album).Play(PlayMode.NewPlaylist);
		}

		[Fact]
		public void StartWaitsForAndHidesWinampAndClosesItOnUninitialize()
		{
			Assert.Equal(7, Windows.GetShowState(Windows.FindWindow("Winamp v1.x", null)));
			Assert.Equal(6, plugin.CachedItems.Length);
			// Dispose calls Uninitialize again after this, so a second call has to be tolerated.
			plugin.Uninitialize();
			Assert.Equal(IntPtr.Zero, Windows.FindWindow("Winamp v1.x", null));
		}

		[Fact]
		public void TransportAndState()
		{
			Queue("Summer Mix");
			Assert.True(instance.PlayState);
			instance.NextTrack();
			Assert.Equal(1, instance.PlaylistPosition);
			instance.PreviousTrack();
			instance.Pause();
			Assert.False(instance.PlayState);
			instance.PlayState = true;
			instance.Stop();
			instance.PlaylistPosition = 1;
			Assert.True(instance.PlayState);
			// Seconds in, milliseconds on the player: 75 becomes 75000.
			instance.TrackPosition = 75;
			Assert.Equal(75000, winamp.Position);
			Assert.Equal(75, instance.TrackPosition);

			// Volume 0–100 maps to 0–255 with truncation: 50*255/100 = 127.5 → 127, and back
			// 127*100/255 = 49.8 → 49.
			instance.Volume = 50;
			Assert.Equal(127, winamp.Volume);
			Assert.Equal(49, instance.Volume);
			instance.Mute = true;
			Assert.True(instance.Mute);
			instance.Mute = false;
			Assert.Equal(127, winamp.Volume);
			// Balance maps to ±127 the same way: -50 → -63.5 → -63, and back → -49.6 → -49.
			instance.Balance = -50;
			Assert.Equal(-63, winamp.Panning);
			Assert.Equal(-49, instance.Balance);
			instance.ShuffleState = instance.ContinuousState = true;
			Assert.True(winamp.Shuffle && winamp.Repeat);
		}

		[Fact]
		public void NowPlayingColumnsRatingAndCover()
		{
			Assert.Null(instance.CurrentItem);
			Queue("Blue Lake");
			MBItem item = instance.CurrentItem;
			// The same object comes back while the track is unchanged, and a new one after
			// NextTrack.
			Assert.Same(item, instance.CurrentItem);
			Assert.Equal("Evening", item.Name);
			Assert.Equal("03:18", item["TrackLength"]);
			item.Rating = 4;
			// The rating lands on the playing track at index 0 and leaves index 1 untouched.
			Assert.Equal(4, instance.GetCurrentPlaylistItem(0).Rating);
			Assert.Equal(0, instance.GetCurrentPlaylistItem(1).Rating);
			// AlbumCover is null even though the library lists cover.png. GetAlbumCover picks up
			// Folder.jpg beside the tracks, and its empty content does not matter.
			Assert.Null(item.AlbumCover);
			File.WriteAllText(TestLibrary.Dir + "\\Folder.jpg", "");
			Assert.Equal(TestLibrary.Dir + "\\Folder.jpg", item.GetAlbumCover(ImageSize.Small));
			instance.NextTrack();
			Assert.NotSame(item, instance.CurrentItem);
			// Position 3 is past the two queued tracks, so there is no current item.
			winamp.Playlist.Position = 3;
			Assert.Null(instance.CurrentItem);
		}

		[Fact]
		public void CurrentPlaylistAndRemovingThePlayingTrack()
		{
			Queue("Summer Mix");
			instance.GetTracksForAlbum("Blue Lake").Play(PlayMode.Append);
			Assert.Equal(4, instance.CurrentPlaylistLength);
			Assert.Equal("Waves,Sunrise,Evening,Morning", Names(instance.CurrentPlaylist));
			Assert.Equal("Evening", instance.GetCurrentPlaylistItem(2).Name);
			Assert.Null(instance.GetCurrentPlaylistItem(4));
			instance.PlaylistPosition = 1;
			// Removing the playing track keeps playback going, and the next track becomes current.
			Assert.True(instance.RemovePlaylistFile(1));
			Assert.Equal("Waves,Evening,Morning", Names(instance.CurrentPlaylist));
			Assert.True(instance.PlayState);
			Assert.Equal("Evening", instance.CurrentItem.Name);
		}

		[Fact]
		public void LibraryLookups()
		{
			Assert.Equal("Morning,Evening", Names(instance.SearchLibrary("anna")));
			// A leading "?" makes a query; the "or" branch with no match adds nothing.
			Assert.Equal("Sunrise", Names(instance.SearchLibrary("?artist = \"Mira Sol\" or title has \"nothing\"")));
			Assert.Equal("Evening,Morning", Names(instance.GetTracksForAlbum("Blue Lake").Items));
			Assert.Equal("Waves", Names(instance.GetTracksForArtistAlbum("The Tides", "Summer Mix").Items));
			// Albums match whole names only, and an empty album matches tracks with no album.
			Assert.Equal("", Names(instance.GetTracksForArtistAlbum("The Tides", "Summer").Items));
			Assert.Equal("Loose", Names(instance.GetTracksForArtistAlbum("Nobody", "").Items));
			Assert.Equal("Waves,Sunrise", Names(instance.GetTracksForGenreAlbum("Pop", "Summer Mix").Items));
			Assert.Equal("Neon", Names(instance.GetTracksForGenreArtistAlbum("Electronic", "Cobalt/Five", "Night Drive").Items));
		}

		[Fact]
		public void PlayingPlaylistsAndFilesWithEachMode()
		{
			MBPlaylist blue = instance.GetTracksForAlbum("Blue Lake");
			blue.Play(PlayMode.NewPlaylist, 0);
			blue.Play(PlayMode.Prepend);
			Assert.Equal("Evening,Morning,Evening", Names(instance.CurrentPlaylist));
			instance.GetTracksForAlbum("Summer Mix").Play(PlayMode.Next);
			instance.GetTracksForAlbum("Night Drive").Play(PlayMode.Append, 0);
			Assert.Equal("Evening,Morning,Evening,Waves,Sunrise,Neon", Names(instance.CurrentPlaylist));

			Assert.True(instance.PlayFile("/music/Loose.mp3", PlayMode.NewPlaylist, 0));
			instance.PlayFile("/elsewhere/Outside.ogg", PlayMode.Append, 0);
			instance.PlayFile("/music/Mix/02 Waves.mp3", PlayMode.Prepend, 0);
			instance.PlayFile("/music/Night/01 Neon.wma", PlayMode.Next, 0);
			// Next inserts after the current track. A file outside the library is still queued.
			Assert.Equal("Waves,Loose,Neon,Outside", Names(instance.CurrentPlaylist));
			Assert.Equal("Loose", instance.CurrentItem.Name);
		}
	}
}
