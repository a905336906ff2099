using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using com.Jallalia.MediaBridge.Plugin;
using com.Jallalia.MediaBridge.Plugin.iTunes;
using iTunesLib;
using MediaBridge.Stubs;
using Xunit;
using static com.Jallalia.MediaBridge.Tests.TestLibrary;
using ITunesPlugin = com.Jallalia.MediaBridge.Plugin.iTunes.Plugin;

namespace com.Jallalia.MediaBridge.Tests
{
	/// <summary>
	/// xUnit builds a new instance per test, so every test gets a freshly written test library and
	/// its own plugin, which Dispose uninitializes.
	/// </summary>
	public class ITunesTests : IDisposable
	{
		ITunesPlugin plugin = new ITunesPlugin();
		PluginInstance instance;
		iTunesApp app;

		public ITunesTests()
		{
			TestLibrary.Write();
			// Set before Initialize, because the player is launched there and the start test
			// expects its window minimized.
			plugin.ShouldHidePlayer = true;
			plugin.Initialize(TestLibrary.Form());
			instance = (PluginInstance)plugin.CreateInstance();
			app = instance.iTunesApp;
		}

		public void Dispose()
		{
			// In the start test Uninitialize has already run, so a second call here must not
			// throw.
			plugin.Uninitialize();
		}

		[Fact]
		public void StartLaunchesAndHidesITunesAndQuitsItOnUninitialize()
		{
			Assert.NotEqual(IntPtr.Zero, Windows.FindWindow(null, "iTunes"));
			Assert.True(app.BrowserWindow.Minimized);
			// The test library holds six tracks: Morning, Evening, Neon, Sunrise, Waves, Loose, at
			// positions 0 to 5.
			Assert.Equal(6, plugin.CachedItems.Length);
			plugin.Uninitialize();
			Assert.Equal(IntPtr.Zero, Windows.FindWindow(null, "iTunes"));
		}

		[Fact]
		public void TransportAndState()
		{
			instance.Play();
			Assert.True(instance.PlayState);
			Assert.Equal("Morning", instance.CurrentItem.Name);
			instance.NextTrack();
			Assert.Equal(1, instance.PlaylistPosition);
			instance.PreviousTrack();
			instance.Pause();
			Assert.False(instance.PlayState);
			instance.TrackPosition = 42;
			Assert.Equal(42, instance.TrackPosition);
			instance.Stop();
			Assert.False(instance.PlayState);
			instance.Volume = 30;
			instance.Mute = instance.ShuffleState = instance.ContinuousState = true;
			Assert.Equal(30, instance.Volume);
			Assert.True(instance.Mute && instance.ShuffleState && instance.ContinuousState);
			// ContinuousState true maps to repeat-one and false to repeat-off on the current
			// playlist.
			Assert.Equal(ITPlaylistRepeatMode.ITPlaylistRepeatModeOne, app.CurrentPlaylist.SongRepeat);
			instance.ContinuousState = false;
			Assert.Equal(ITPlaylistRepeatMode.ITPlaylistRepeatModeOff, app.CurrentPlaylist.SongRepeat);
		}

		[Fact]
		public void NowPlayingColumnsRatingAndCovers()
		{
			instance.PlaylistPosition = 2;
			MBItem item = instance.CurrentItem;
			// While the position is unchanged, CurrentItem hands back the same object.
			Assert.Same(item, instance.CurrentItem);
			// Minutes keep counting past 99 instead of rolling into hours.
			Assert.Equal("100:01", item["TrackLength"]);
			Assert.Equal("Cobalt/Five", item["Album Artist (auto)"]);
			Assert.Equal("2009", item["Year"]);
			app.CurrentTrack.Rating = 80;
			// The player rates 0 to 100 and the item 0 to 5, at 20 per star: 80 gives 4, and 3
			// gives 60.
			Assert.Equal(4, item.Rating);
			item.Rating = 3;
			Assert.Equal(60, app.CurrentTrack.Rating);

			string jpg = item.GetAlbumCover(ImageSize.Large);
			// The cover file is named "album - artist" with the '/' replaced: "Cobalt/Five"
			// becomes "Cobalt_Five".
			Assert.EndsWith("Night Drive - Cobalt_Five.jpg", jpg);
			File.WriteAllText(jpg, "kept");
			// An existing cover file is returned as is, not rewritten, so the "kept" text
			// survives.
			Assert.Equal("kept", File.ReadAllText(item.AlbumCover));
			File.Delete(jpg);

			instance.PlaylistPosition = 3;
			Assert.Equal("(Various)", instance.CurrentItem["Album Artist (auto)"]);
			string fromBmp = instance.CurrentItem.AlbumCover;
			// A "(Various)" album's cover is named after the album alone, and the saved artwork
			// must decode as JPEG.
			Assert.EndsWith("Summer Mix.jpg", fromBmp);
			using (Image image = Image.FromFile(fromBmp))
				Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
			File.Delete(fromBmp);

			instance.PlaylistPosition = 4;
			// With no artwork, AlbumCover is null, not an empty path.
			Assert.Null(instance.CurrentItem.AlbumCover);
			instance.PlaylistPosition = 5;
			Assert.Null(instance.CurrentItem.AlbumCover);
		}

		[Fact]
		public void CurrentPlaylistAndRemovalThroughTheWorkingPlaylist()
		{
			Assert.Equal(6, instance.CurrentPlaylistLength);
			Assert.Equal("Evening", instance.CurrentPlaylist[1].Name);
			Assert.Equal("Waves", instance.GetCurrentPlaylistItem(4).Name);
			// One past the end gives null rather than throwing.
			Assert.Null(instance.GetCurrentPlaylistItem(6));
			instance.PlaylistPosition = 0;
			instance.RemovePlaylistFile(1);
			IITPlaylist working = app.LibrarySource.Playlists.get_ItemByName(ITunesPlugin.NRPlaylistName);
			Assert.Equal(5, working.Tracks.Count);
			// Removal edits the working playlist only; the library keeps all six tracks.
			Assert.Equal(6, app.LibraryPlaylist.Tracks.Count);
		}

		[Fact]
		public void LibraryLookupsAndPlayingPlaylists()
		{
			Assert.Empty(instance.SearchLibrary("nothing like it"));
			// The search ignores case: "anna" finds both tracks by Anna Vale.
			Assert.Equal("Morning,Evening", Names(instance.SearchLibrary("anna")));
			Assert.Equal("Morning,Evening", Names(instance.GetTracksForAlbum("Blue Lake").Items));
			// An empty album name matches the track that has no album.
			Assert.Equal("Loose", Names(instance.GetTracksForAlbum("").Items));
			Assert.Equal("Sunrise,Waves", Names(instance.GetTracksForArtistAlbum("(Various)", "Summer Mix").Items));
			// A null album means every album by the artist.
			Assert.Equal("Neon", Names(instance.GetTracksForArtistAlbum("Cobalt/Five", null).Items));
			Assert.Equal("Morning,Evening", Names(instance.GetTracksForGenreAlbum("Folk", "Blue Lake").Items));
			Assert.Equal("Waves", Names(instance.GetTracksForGenreArtistAlbum("Pop", "The Tides", "Summer Mix").Items));
			Assert.Equal(new[] { "Library", "Favourites", "Road Trip" }, instance.GetPlaylists());
			// An unknown playlist gives an empty playlist, not null.
			Assert.Empty(instance.GetPlaylist("No such").Items);

			MBPlaylist roadTrip = instance.GetPlaylist("Road Trip");
			Assert.True(roadTrip.Play(PlayMode.NewPlaylist));
			Assert.Equal("Morning,Neon", Names(instance.CurrentPlaylist));
			Assert.True(instance.PlayState && instance.IsNetRemotePlaylist);
			instance.GetPlaylist("Favourites").Play(PlayMode.Append, 1);
			instance.GetPlaylist("Favourites").Play(PlayMode.Next, 1);
			// Each call with index 1 adds only Evening, the second item of Favourites.
			Assert.Equal("Morning,Neon,Evening,Evening", Names(instance.CurrentPlaylist));
			// Index -1 loads the whole playlist.
			Assert.True(instance.PlayLibrary("Favourites", -1, PlayMode.NewPlaylist));
			Assert.Equal("Morning,Evening", Names(instance.CurrentPlaylist));
		}

		[Fact]
		public void UserPlaylists()
		{
			// The library and the not-yet-used working playlist are not listed.
			Assert.Equal("Favourites,Road Trip", string.Join(",", instance.GetUserPlaylists().Select(p => p.Name)));
			Assert.Null(instance.GetUserPlaylist("Mine", false));
			MBUserPlaylist mine = instance.GetUserPlaylist("Mine", true);
			mine.Add(plugin.CachedItems.Take(3).ToArray(), PlaylistAddPosition.End);
			mine.Remove(new[] { plugin.CachedItems[1] });
			Assert.Equal("Morning,Neon", Names(instance.GetPlaylist("Mine").Items));
		}

		[Fact]
		public void EqualizerScalesBandsAndLeavesFixedPresets()
		{
			instance.EQOn = true;
			// Band 0 is the preamp and bands 1 to 10 follow. The scale is ±100 to ±12: 50 gives
			// 6.0 and -100 gives -12.0.
			Assert.Equal(11, instance.EQBandCount);
			instance.SetEQBand(0, 50);
			instance.SetEQBand(10, -100);
			Assert.Equal(6.0, app.CurrentEQPreset.Preamp);
			Assert.Equal(-12.0, app.CurrentEQPreset.Band10);
			Assert.Equal(-100, instance.GetEQBand(10));
			// An index past the last band reads as 0.
			Assert.Equal(0, instance.GetEQBand(11));
			app.CurrentEQPreset.Modifiable = false;
			instance.SetEQBand(0, 0);
			// On a fixed preset the set is ignored and band 0 keeps 50.
			Assert.Equal(50, instance.GetEQBand(0));
		}

		[Fact]
		public void CustomVisualizerCommandsAndChangedVariables()
		{
			// The first idle reports two variables; later idles report only changes.
			Assert.Equal(2, instance.CustomIdle().Length);
			Assert.Empty(instance.CustomIdle());
			instance.CallCustomCommand(new CustomCommand("S", new[] { "MP.ShowVisualizations", "1" }));
			instance.CallCustomCommand(new CustomCommand("S", new[] { "MP.VisualizationsFullScreen", "0" }));
			CustomVariable[] changed = instance.CustomIdle();
			// Of the two sets, only ShowVisualizations comes back as changed.
			Assert.Equal("MP.ShowVisualizations", changed.Single().Name);
			Assert.Equal("1", changed.Single().Value);
			instance.CallCustomCommand(new CustomCommand("X", new[] { "TOGGLE", "ShowVisualizations" }));
			Assert.False(app.VisualsEnabled);
		}
	}
}
