using System;
using System.IO;
using System.Linq;
using com.Jallalia.MediaBridge.Plugin;
using com.Jallalia.MediaBridge.Plugin.WMP;
using Xunit;

namespace com.Jallalia.MediaBridge.Tests
{
	public class WmpTests : IDisposable
	{
		com.Jallalia.MediaBridge.Plugin.WMP.Plugin plugin = new com.Jallalia.MediaBridge.Plugin.WMP.Plugin();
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

		public static string Names(MBItem[] items)
		{
			return string.Join(",", items.Select(i => i.Name));
		}

		[Fact]
		public void StartMakesThePlayerAndCachesTheCollectionAndUninitializeClosesIt()
		{
			Assert.Equal("Windows Media Player", plugin.Name);
			Assert.Equal("Morning,Evening,Neon,Sunrise,Waves,Loose", Names(plugin.CachedItems));
			instance.PlayLibrary("Favourites", -1, PlayMode.NewPlaylist);
			Assert.True(instance.PlayState);
			plugin.Uninitialize();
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
			Assert.Equal(0, instance.PlaylistPosition);
			instance.PlayState = false;
			Assert.False(instance.PlayState);
			instance.PlaylistPosition = 1;
			Assert.True(instance.PlayState);
			Assert.Equal("Evening", instance.CurrentItem.Name);
			instance.TrackPosition = 12;
			Assert.Equal(12, instance.TrackPosition);
			instance.Stop();
			Assert.Equal(0, instance.TrackPosition);
			instance.Volume = 30;
			instance.Balance = -20;
			instance.Mute = instance.ShuffleState = instance.ContinuousState = true;
			Assert.Equal(30, instance.Volume);
			Assert.Equal(-20, instance.Balance);
			Assert.True(instance.Mute && instance.ShuffleState && instance.ContinuousState);
		}

		[Fact]
		public void NowPlayingAndTheCurrentPlaylist()
		{
			Assert.Null(instance.CurrentItem);
			Assert.Equal(-1, instance.PlaylistPosition);
			instance.PlayLibrary("Road Trip", -1, PlayMode.NewPlaylist);
			instance.NextTrack();
			MBItem item = instance.CurrentItem;
			Assert.Equal("Neon", item.Name);
			Assert.Equal("100:01", item["TrackLength"]);
			Assert.Equal("Cobalt Five", item["Album Artist (auto)"]);
			Assert.Equal("Electronic", item["Genre"]);
			Assert.Equal("2009", item["Year"]);
			item.Rating = 3;
			Assert.Equal(3, instance.CurrentItem.Rating);
			Assert.Equal(2, instance.CurrentPlaylistLength);
			Assert.Equal("Morning,Neon", Names(instance.CurrentPlaylist));
			Assert.Equal("Morning", instance.GetCurrentPlaylistItem(0).Name);
			Assert.Null(instance.GetCurrentPlaylistItem(2));
			Assert.True(instance.RemovePlaylistFile(0));
			Assert.Equal("Neon", Names(instance.CurrentPlaylist));
			Assert.Equal(0, instance.PlaylistPosition);
		}

		[Fact]
		public void LibraryLookups()
		{
			Assert.Equal("Morning,Evening", Names(instance.SearchLibrary("ANNA")));
			Assert.Empty(instance.SearchLibrary("nothing like it"));
			Assert.Equal("Sunrise,Waves", Names(instance.GetTracksForAlbum("Summer Mix").Items));
			Assert.Equal("Waves", Names(instance.GetTracksForArtistAlbum("The Tides", "Summer Mix").Items));
			Assert.Equal("Morning,Evening", Names(instance.GetTracksForGenreAlbum("Folk", "Blue Lake").Items));
			Assert.Equal("", Names(instance.GetTracksForGenreArtistAlbum("Pop", "Anna Vale", "Blue Lake").Items));
			Assert.Equal(new[] { "Favourites", "Road Trip" }, instance.GetPlaylists());
			Assert.Equal("Morning,Neon", Names(instance.GetPlaylist("Road Trip").Items));
			Assert.Null(instance.GetPlaylist("No such"));
			Assert.False(instance.PlayLibrary("No such", -1, PlayMode.NewPlaylist));
		}

		[Fact]
		public void PlayingPlaylistsAndFilesWithEachMode()
		{
			MBPlaylist blue = instance.GetTracksForAlbum("Blue Lake");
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
