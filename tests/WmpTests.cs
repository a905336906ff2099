using System;
using com.Jallalia.MediaBridge.Plugin;
using com.Jallalia.MediaBridge.Plugin.WMP;
using Xunit;
using static com.Jallalia.MediaBridge.Tests.TestLibrary;
using PlayerPlugin = com.Jallalia.MediaBridge.Plugin.WMP.Plugin;

namespace com.Jallalia.MediaBridge.Tests
{
	public class WmpTests : IDisposable
	{
		PlayerPlugin plugin = new PlayerPlugin();
		PluginInstance instance;

		public WmpTests()
		{
			TestLibrary.Write();
			plugin.Initialize(TestLibrary.Form());
			instance = (PluginInstance)plugin.CreateInstance();
		}

		public void Dispose()
		{
			plugin.Uninitialize();
		}

		[Fact]
		public void StartMakesThePlayerAndCachesTheCollectionAndUninitializeClosesIt()
		{
			// Cached in the order the library file lists them.
			Assert.Equal("Morning,Evening,Neon,Sunrise,Waves,Loose", Names(plugin.CachedItems));
			instance.PlayLibrary("Favourites", -1, PlayMode.NewPlaylist);
			Assert.True(instance.PlayState);
			plugin.Uninitialize();
			// Uninitialize stops playback.
			Assert.False(instance.PlayState);
		}

		[Fact]
		public void TransportAndState()
		{
			instance.GetTracksForAlbum("Blue Lake").Play(PlayMode.NewPlaylist);
			Assert.True(instance.PlayState);
			instance.NextTrack();
			Assert.Equal(1, instance.PlaylistPosition);
			instance.PreviousTrack();
			instance.PlayState = false;
			Assert.False(instance.PlayState);
			instance.PlaylistPosition = 1;
			Assert.True(instance.PlayState);
			Assert.Equal("Evening", instance.CurrentItem.Name);
			instance.TrackPosition = 12;
			Assert.Equal(12, instance.TrackPosition);
			instance.Stop();
			// Stop rewinds to 0.
			Assert.Equal(0, instance.TrackPosition);
			instance.Volume = instance.Balance = 30;
			instance.Mute = instance.ShuffleState = instance.ContinuousState = true;
			// Unlike Winamp, these values read back unscaled.
			Assert.True(instance.Volume + instance.Balance == 60 && instance.Mute && instance.ShuffleState && instance.ContinuousState);
		}

		[Fact]
		public void NowPlayingAndTheCurrentPlaylist()
		{
			Assert.Null(instance.CurrentItem);
			// -1 while nothing is queued.
			Assert.Equal(-1, instance.PlaylistPosition);
			instance.PlayLibrary("Road Trip", -1, PlayMode.NewPlaylist);
			instance.NextTrack();
			MBItem item = instance.CurrentItem;
			Assert.Equal("Neon", item.Name);
			// 6001 seconds gives "100:01"; minutes do not roll over into hours.
			Assert.Equal("100:01", item["TrackLength"]);
			Assert.Equal("2009", item["Year"]);
			item.Rating = 3;
			Assert.Equal(3, instance.CurrentItem.Rating);
			Assert.Equal(2, instance.CurrentPlaylistLength);
			Assert.Equal("Morning,Neon", Names(instance.CurrentPlaylist));
			Assert.Equal("Morning", instance.GetCurrentPlaylistItem(0).Name);
			Assert.Null(instance.GetCurrentPlaylistItem(2));
			Assert.True(instance.RemovePlaylistFile(0));
			Assert.Equal("Neon", Names(instance.CurrentPlaylist));
			// Removing a track before the current one shifts the position from 1 to 0.
			Assert.Equal(0, instance.PlaylistPosition);
		}

		[Fact]
		public void LibraryLookups()
		{
			Assert.Equal("Morning,Evening", Names(instance.SearchLibrary("ANNA")));
			Assert.Equal("Sunrise,Waves", Names(instance.GetTracksForAlbum("Summer Mix").Items));
			Assert.Equal("Waves", Names(instance.GetTracksForArtistAlbum("The Tides", "Summer Mix").Items));
			Assert.Equal("Morning,Evening", Names(instance.GetTracksForGenreAlbum("Folk", "Blue Lake").Items));
			// The genre has to match too; Blue Lake is Folk.
			Assert.Equal("", Names(instance.GetTracksForGenreArtistAlbum("Pop", "Anna Vale", "Blue Lake").Items));
			// Playlist names come from the last library column, each listed once.
			Assert.Equal(new[] { "Favourites", "Road Trip" }, instance.GetPlaylists());
			Assert.Equal("Morning,Neon", Names(instance.GetPlaylist("Road Trip").Items));
			Assert.False(instance.PlayLibrary("No such", -1, PlayMode.NewPlaylist));
		}

		[Fact]
		public void PlayingPlaylistsAndFilesWithEachMode()
		{
			MBPlaylist blue = instance.GetTracksForAlbum("Blue Lake");
			// Album order here is Morning,Evening, so start index 1 plays Evening, which stays
			// current through the later adds.
			blue.Play(PlayMode.NewPlaylist, 1);
			instance.GetTracksForAlbum("Night Drive").Play(PlayMode.Prepend);
			instance.GetTracksForAlbum("Summer Mix").Play(PlayMode.Next);
			blue.Play(PlayMode.Append, 0);
			Assert.Equal("Neon,Evening,Sunrise,Waves,Morning", Names(instance.CurrentPlaylist));
			Assert.Equal("Evening", instance.CurrentItem.Name);

			Assert.True(instance.PlayFile("/music/Loose.mp3", PlayMode.NewPlaylist, 0));
			instance.PlayFile("/elsewhere/Outside.ogg", PlayMode.Append, 0);
			instance.PlayFile("/music/Mix/02 Waves.mp3", PlayMode.Prepend, 0);
			instance.PlayFile("/music/Night/01 Neon.wma", PlayMode.Next, 0);
			Assert.Equal("Waves,Loose,Neon,Outside", Names(instance.CurrentPlaylist));
			Assert.Equal("Loose", instance.CurrentItem.Name);
		}
	}
}
