using System;
using System.IO;
using System.Linq;
using com.Jallalia.MediaBridge.Plugin;
using com.Jallalia.MediaBridge.Plugin.iTunes;
using iTunesLib;
using Xunit;

namespace com.Jallalia.MediaBridge.Tests
{
	public class SessionTests : IDisposable
	{
		ProgramFixture program = new ProgramFixture("iTunes");
		RemoteClient remote;
		iTunesApp app;

		public SessionTests()
		{
			remote = new RemoteClient(program.Port);
			app = ((PluginInstance)program.Form.instance).iTunesApp;
		}

		public void Dispose()
		{
			remote.Dispose();
			program.Dispose();
		}

		static string Rows(string reply)
		{
			return string.Join(",", reply.Split('\n').Skip(1).Select(row => row.Split('\t')[0]));
		}

		[Fact]
		public void VariablesAreSetAndChangesArePushed()
		{
			Assert.Equal("0", remote.WaitFor("MP.PlayState", "0"));
			foreach (string[] set in new[] { new[] { "MP.PlayState", "1" }, new[] { "MP.Volume", "40" }, new[] { "MP.Mute", "1" }, new[] { "MP.Shuffle", "1" },
				new[] { "MP.Repeat", "1" }, new[] { "MP.PlaylistPosition", "2" }, new[] { "MP.TrackPosition", "30" }, new[] { "MP.Rating", "5" }, new[] { "MP.EQ", "1" }, new[] { "MP.EQ.3", "50" } })
			{
				Assert.Equal("OK", remote.Ask("S", set[0], set[1]));
				Assert.Equal(set[1], remote.WaitFor(set[0], set[1]));
			}
			Assert.Equal(40, app.SoundVolume);
			Assert.Equal(100, app.CurrentTrack.Rating);
			Assert.Equal(6.0, app.CurrentEQPreset.Band3);
			Assert.Equal("Neon", remote.WaitFor("MP.Track", "Neon"));
			Assert.Equal("100:01", remote.Pushed["MP.TrackLength"]);
			Assert.Equal("6", remote.Pushed["MP.PlaylistLength"]);
			Assert.Equal("0", remote.Pushed["MP.Balance"]);

			Assert.Equal("OK", remote.Ask("S", "MP.ShowVisualizations", "1"));
			Assert.Equal("1", remote.WaitFor("MP.ShowVisualizations", "1"));
			Assert.StartsWith("ERR", remote.Ask("S", "MP.Volume", "loud"));
		}

		[Fact]
		public void ActionsReachThePlayerAndAnswer()
		{
			Assert.Equal("OK", remote.Ask("X", "PLAY"));
			Assert.Equal("OK", remote.Ask("X", "NEXT"));
			Assert.Equal("Evening", app.CurrentTrack.Name);
			Assert.Equal("OK", remote.Ask("X", "PREVIOUS"));
			Assert.Equal("OK", remote.Ask("X", "PAUSE"));
			Assert.Equal(ITPlayerState.ITPlayerStateStopped, app.PlayerState);
			Assert.Equal("OK", remote.Ask("X", "STOP"));

			Assert.Equal("L\tSEARCH\n1\tMorning\tAnna Vale\tBlue Lake\t04:05\t" + TestLibrary.Dir + "\\01 Morning.mp3\n2\tEvening\tAnna Vale\tBlue Lake\t03:18\t" + TestLibrary.Dir + "\\02 Evening.mp3",
				remote.Ask("X", "SEARCH", "anna"));
			Assert.Equal("L\tBROWSE\n\nElectronic\nFolk\nPop", remote.Ask("X", "BROWSE", "Genre"));
			Assert.Equal("1,2", Rows(remote.Ask("X", "ALBUM", "Blue Lake")));
			Assert.Equal("4,5", Rows(remote.Ask("X", "ARTISTALBUM", "(Various)", "Summer Mix")));
			Assert.Equal("1,2", Rows(remote.Ask("X", "GENREALBUM", "Folk", "Blue Lake")));
			Assert.Equal("5", Rows(remote.Ask("X", "GENREARTISTALBUM", "Pop", "The Tides", "Summer Mix")));
			Assert.Equal("L\tPLAYLISTS\nLibrary\nFavourites\nRoad Trip", remote.Ask("X", "PLAYLISTS"));
			Assert.Equal("1,3", Rows(remote.Ask("X", "PLAYLIST", "Road Trip")));

			Assert.Equal("OK", remote.Ask("X", "ALBUM", "Blue Lake", "NewPlaylist", "1"));
			Assert.Equal("2", Rows(remote.Ask("X", "CURRENTPLAYLIST")));
			Assert.Equal("OK", remote.Ask("X", "GENREARTISTALBUM", "Pop", "The Tides", "Summer Mix", "Append"));
			Assert.Equal("OK", remote.Ask("X", "PLAYLIST", "Road Trip", "Append"));
			Assert.Equal("2,5,1,3", Rows(remote.Ask("X", "CURRENTPLAYLIST")));
			Assert.Equal("5", Rows(remote.Ask("X", "ITEM", "1")));
			Assert.Equal("L\tITEM", remote.Ask("X", "ITEM", "9"));
			Assert.Equal("OK", remote.Ask("X", "REMOVE", "1"));
			Assert.Equal("2,1,3", Rows(remote.Ask("X", "CURRENTPLAYLIST")));
			Assert.StartsWith("ERR", remote.Ask("X", "PLAYFILE", "/music/Loose.mp3", "Append"));
			Assert.StartsWith("ERR", remote.Ask("X", "PLAYFILES", "/music/Loose.mp3"));

			Assert.Equal("OK", remote.Ask("X", "USERADD", "Mine", "3", "4", "6"));
			Assert.Equal("OK", remote.Ask("X", "USERREMOVE", "Mine", "4"));
			Assert.Equal("OK", remote.Ask("X", "USERRENAME", "Mine", "Ours"));
			Assert.Equal("L\tUSERPLAYLISTS\nFavourites\nRoad Trip\n" + com.Jallalia.MediaBridge.Plugin.iTunes.Plugin.NRPlaylistName + "\nOurs", remote.Ask("X", "USERPLAYLISTS"));
			Assert.Equal("3,6", Rows(remote.Ask("X", "PLAYLIST", "Ours")));

			Assert.Equal("OK", remote.Ask("S", "MP.PlaylistPosition", "2"));
			byte[] cover = remote.AskBytes("X", "COVER");
			Assert.Equal(File.ReadAllBytes(Path.Combine(TestLibrary.Dir, "cover.jpg")), cover);
		}

		[Fact]
		public void UnknownCommandsGoToTheCustomHandlerAndBadRequestsGetErr()
		{
			Assert.Equal("OK", remote.Ask("X", "TOGGLE", "ShowVisualizations"));
			Assert.True(app.VisualsEnabled);
			Assert.Equal("OK", remote.Ask("HELLO"));
			Assert.StartsWith("ERR\t", remote.Ask("X", "ITEM"));
			Assert.StartsWith("ERR\t", remote.Ask("X", "ALBUM", "Blue Lake", "Sideways"));
			Assert.Equal("OK", remote.Ask("X", "PLAY"));
		}
	}
}

namespace com.Jallalia.MediaBridge.Tests
{
	public class PlainPlayerSessionTests
	{
		[Fact]
		public void WithoutACustomHandlerUnknownCommandsGetErr()
		{
			using (ProgramFixture program = new ProgramFixture("WinAmp"))
			using (RemoteClient remote = new RemoteClient(program.Port))
			{
				Assert.Equal("WinAmp", program.Form.plugin.Name);
				Assert.StartsWith("ERR\t", remote.Ask("HELLO"));
				Assert.StartsWith("ERR\t", remote.Ask("X", "NOPE"));
				Assert.StartsWith("ERR\t", remote.Ask("S", "MP.Track", "x"));
				Assert.Equal("L\tUSERPLAYLISTS", remote.Ask("X", "USERPLAYLISTS"));
				Assert.Equal("OK", remote.Ask("X", "PLAYFILE", "/music/Loose.mp3", "NewPlaylist"));
				Assert.Equal("Loose", remote.WaitFor("MP.Track", "Loose"));
			}
		}
	}
}
