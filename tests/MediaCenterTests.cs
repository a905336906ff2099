using System;
using System.IO;
using System.Linq;
using System.Threading;
using com.Jallalia.MediaBridge.Plugin;
using com.Jallalia.MediaBridge.Plugin.WXPMCE;
using com.Jallalia.MediaBridge.Service;
using MediaBridge.Stubs;
using Microsoft.MediaCenter.AddIn;
using Xunit;
using static com.Jallalia.MediaBridge.Tests.TestLibrary;

namespace com.Jallalia.MediaBridge.Tests
{
	/// <summary>
	/// Runs the add-in against the stub host, as Media Center would, with the plugin talking to it.
	/// </summary>
	public class MediaCenterTests : IDisposable
	{
		AddInHost host = new AddInHost();
		MediaBridgeAddIn addIn = new MediaBridgeAddIn();
		Thread mediaCenter;
		WXPMCEPlugin plugin = new WXPMCEPlugin();
		WXPMCEPluginInstance instance;
		MediaCenterEnvironment mc;

		public MediaCenterTests()
		{
			TestLibrary.Write();
			mc = host.MediaCenterEnvironment;
			addIn.Initialize(null, null);
			// Launch blocks until Uninitialize, so it runs on its own thread, which Dispose joins.
			mediaCenter = new Thread(() => addIn.Launch(host));
			mediaCenter.Start();
			plugin.Initialize(TestLibrary.Form());
			instance = (WXPMCEPluginInstance)plugin.CreateInstance();
			// Reading Mute fails until the launched add-in answers. The wait ends at the first
			// read that succeeds and reports unmuted.
			Assert.True(NetworkTests.WaitFor(() => { try { return !instance.Mute; } catch (Exception) { return false; } }));
		}

		public void Dispose()
		{
			addIn.Uninitialize();
			mediaCenter.Join();
		}

		/// <summary>
		/// Returns the keys sent so far, up to 256. Tests compare only the tail.
		/// </summary>
		static int[] Keys()
		{
			int[] keys = new int[256];
			return keys.Take(Windows.GetKeys(keys, 256)).ToArray();
		}

		[Fact]
		public void InstancesShareTheHandlerMadeByInitialize()
		{
			Assert.NotNull(instance.MediaCenterHandler);
			Assert.Same(instance.MediaCenterHandler, ((WXPMCEPluginInstance)plugin.CreateInstance()).MediaCenterHandler);
		}

		[Fact]
		public void OutsideAudioModeMediaCenterAnswersAndInsideTheEmbeddedPlayer()
		{
			mc.AudioMixer.Volume = 20;
			mc.Transport.Position = TimeSpan.FromSeconds(42);
			// Outside audio mode, volume, position and state come from Media Center, and a played
			// file is a one-item playlist.
			Assert.True(instance.PlayFile("/videos/Trip.wmv", PlayMode.NewPlaylist, 0));
			Assert.Equal(20, instance.Volume);
			Assert.True(instance.PlayState);
			Assert.Equal(42, instance.TrackPosition);
			Assert.Equal("Trip", instance.CurrentItem.Name);
			Assert.Equal("Trip", Names(instance.CurrentPlaylist));
			Assert.Equal(1, instance.CurrentPlaylistLength);
			Assert.Equal(0, instance.PlaylistPosition);
			Assert.Null(instance.GetCurrentPlaylistItem(1));
			instance.PlayState = false;
			instance.TrackPosition = 5;
			instance.Volume = 30;
			Assert.Equal(PlayState.Paused, mc.Transport.PlayState);
			Assert.Equal(5, mc.Transport.Position.TotalSeconds);
			Assert.Equal(30, mc.AudioMixer.Volume);

			instance.MediaCenterHandler.GoPage(PageId.MyMusic, null);
			Assert.True(instance.PlayFile("/music/Loose.mp3", PlayMode.NewPlaylist, 0));
			instance.Volume = 70;
			instance.Mute = true;
			// In audio mode the embedded player keeps its own volume, so the mixer stays at 30.
			// Mute still reaches the mixer.
			Assert.Equal(30, mc.AudioMixer.Volume);
			Assert.Equal(70, instance.Volume);
			Assert.True(mc.AudioMixer.Mute && instance.Mute);
			Assert.Equal("Loose", instance.CurrentItem.Name);
		}

		[Fact]
		public void FilesAndPlaylistsGoByTypeAndMode()
		{
			// The type follows the extension, whatever its case; http addresses and mp3 files
			// count as audio.
			foreach (string[] file in new[] { new[] { "/v/Show.dvr-ms", "Video" }, new[] { "/p/Lake.JPG", "Picture" }, new[] { "http://radio/x", "Audio" }, new[] { "/music/Loose.mp3", "Audio" } })
			{
				instance.PlayFile(file[0], PlayMode.Append, 0);
				Assert.Equal("PlayMedia " + file[1] + " " + file[0], mc.LastRequest);
			}
			Assert.False(instance.MediaCenterHandler.IsAudioMode);

			string photos = Path.Combine(TestLibrary.Dir, ".photos"), empty = Path.Combine(TestLibrary.Dir, "empty");
			Directory.CreateDirectory(empty);
			Directory.CreateDirectory(photos);
			File.WriteAllText(Path.Combine(photos, "a.png"), "");
			instance.PlayFiles(new[] { empty });
			// An empty folder plays nothing, leaving the last file playing.
			Assert.Equal("/music/Loose.mp3", mc.Playing.Single());
			instance.PlayFiles(new[] { "/v/Show.dvr-ms" });
			Assert.Equal("PlayMedia Video /v/Show.dvr-ms", mc.LastRequest);
			instance.PlayFiles(new[] { photos });
			Assert.StartsWith("PlayMedia Picture", mc.LastRequest);
			instance.PlayFiles(new[] { "/music/Mix/02 Waves.mp3", "/music/Loose.mp3" });
			// Audio files leave what Media Center plays alone. They go to the embedded list, seen
			// once My Music opens.
			Assert.Equal(photos, mc.Playing.Single());
			instance.MediaCenterHandler.GoPage(PageId.MyMusic, null);
			Assert.Equal("Waves,Loose", Names(instance.CurrentPlaylist));

			MBPlaylist blue = instance.GetTracksForAlbum("Blue Lake");
			blue.Play(PlayMode.NewPlaylist);
			Assert.Equal(2, mc.Playing.Count);
			Assert.Equal(PageId.MyMusic, mc.Page);
			Assert.True(instance.MediaCenterHandler.IsAudioMode);
			mc.Page = PageId.Start;
			blue.Play(PlayMode.Append, 0);
			Assert.Equal(2, mc.Playing.Count);
			// Appending from another page returns to My Music and adds only index 0 (Morning) to
			// the embedded list.
			Assert.Equal(PageId.MyMusic, mc.Page);
			Assert.Equal("Waves,Loose,Morning", Names(instance.CurrentPlaylist));
			// The return to My Music is made with a two-key sequence, which must be the last keys
			// sent.
			Assert.Equal(new[] { 0x11, 0x4D }, Keys().Skip(Keys().Length - 2));
		}

		[Fact]
		public void CustomCommandsSendKeysPagesAndDialogs()
		{
			instance.CallCustomCommand(new CustomCommand("MCE.Go", new[] { "Home" }));
			Assert.Equal(new[] { 0x12, 0x5B, 0x0D }, Keys().Skip(Keys().Length - 3));
			instance.CallCustomCommand(new CustomCommand("MCE.Go", new[] { "My Music" }));
			Assert.True(instance.MediaCenterHandler.IsAudioMode);
			int sent = Keys().Length;
			instance.CallCustomCommand(new CustomCommand("MCE.Go", new[] { "Kitchen" }));
			// An unknown page name sends no keys.
			Assert.Equal(sent, Keys().Length);
			instance.CallCustomCommand(new CustomCommand("MCE.Key", new[] { "My Photos" }));
			Assert.Equal(new[] { 0x11, 0x49 }, Keys().Skip(sent));
			// Going to any page other than My Music leaves audio mode.
			Assert.False(instance.MediaCenterHandler.IsAudioMode);

			instance.CallCustomCommand(new CustomCommand("S", new[] { "MP.ShowVisualizations", "1" }));
			Assert.Equal(PageId.Visualizations, mc.Page);
			instance.CallCustomCommand(new CustomCommand("X", new[] { "SHOWDIALOG", "Dinner is ready", "Kitchen" }));
			// The arguments are the message, then the caption.
			Assert.Equal("Dialog \"Kitchen\": Dinner is ready", mc.LastRequest);
			Assert.Empty(instance.CustomIdle());
		}
	}
}
