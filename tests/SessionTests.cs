using System;
using System.IO;
using System.Linq;
using System.Text;
using com.Jallalia.MediaBridge.Plugin.iTunes;
using iTunesLib;
using Xunit;
using ITunesPlugin = com.Jallalia.MediaBridge.Plugin.iTunes.Plugin;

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
			// The player is reached through the form's instance, so commands can be checked
			// against its own state.
			app = ((PluginInstance)program.Form.instance).iTunesApp;
		}

		public void Dispose()
		{
			remote.Dispose();
			program.Dispose();
		}

		static string Rows(string reply)
		{
			// A list reply has a header line, then rows; this keeps each row's first field, e.g.
			// "1" from the ITEM row.
			return string.Join(",", reply.Split('\n').Skip(1).Select(row => row.Split('\t')[0]));
		}

		[Fact]
		public void VariablesAreSetAndChangesArePushed()
		{
			foreach (string[] set in "MP.PlayState 1,MP.Volume 40,MP.Mute 1,MP.Shuffle 1,MP.Repeat 1,MP.PlaylistPosition 2,MP.TrackPosition 30,MP.Rating 5,MP.EQ 1,MP.EQ.3 50".Split(',').Select(v => v.Split(' ')))
			{
				Assert.Equal("OK", remote.Ask("S", set[0], set[1]));
				// Each set answers OK and is then pushed back with the same value.
				Assert.Equal(set[1], remote.WaitFor(set[0], set[1]));
			}
			Assert.Equal(40, app.SoundVolume);
			Assert.Equal(100, app.CurrentTrack.Rating);
			// Same scale as the plugin: 50 gives 6.0, and rating 5 gives 100.
			Assert.Equal(6.0, app.CurrentEQPreset.Band3);
			Assert.Equal("Neon", remote.WaitFor("MP.Track", "Neon"));
			Assert.Equal("100:01", remote.Pushed["MP.TrackLength"]);

			Assert.Equal("OK", remote.Ask("S", "MP.ShowVisualizations", "1"));
			Assert.Equal("1", remote.WaitFor("MP.ShowVisualizations", "1"));
		}

		// Each request, its fields joined by tabs, then its answer: a list as its rows' first fields.
		void Check(params string[] steps)
		{
			for (int i = 0; i < steps.Length; i += 2)
			{
				string reply = remote.Ask(steps[i]);
				Assert.Equal(steps[i + 1], reply.StartsWith("L\t") ? Rows(reply) : reply);
			}
		}

		[Fact]
		public void ActionsReachThePlayerAndAnswer()
		{
			Check("X\tPLAY", "OK", "X\tNEXT", "OK", "X\tPREVIOUS", "OK", "X\tNEXT", "OK", "X\tPAUSE", "OK");
			Assert.Equal("Evening", app.CurrentTrack.Name);
			// After PAUSE the player reports stopped, on Evening.
			Assert.Equal(ITPlayerState.ITPlayerStateStopped, app.PlayerState);
			// Lists give 1-based library ids; unknown albums give empty lists, not ERR. REMOVE
			// takes a 0-based position, so 1 drops Waves (id 5).
			Check("X\tSTOP", "OK", "X\tSEARCH\tanna", "1,2", "X\tBROWSE\tGenre", ",Electronic,Folk,Pop", "X\tALBUM\tBlue Lake", "1,2", "X\tALBUM\tNone", "", "X\tGENREALBUM\tPop\tNone", "", "X\tGENREARTISTALBUM\tPop\tx\tNone", "",
				"X\tARTISTALBUM\t(Various)\tSummer Mix", "4,5", "X\tGENREALBUM\tFolk\tBlue Lake", "1,2",
				"X\tGENREARTISTALBUM\tPop\tThe Tides\tSummer Mix", "5", "X\tPLAYLISTS", "Library,Favourites,Road Trip", "X\tPLAYLIST\tRoad Trip", "1,3",
				"X\tALBUM\tBlue Lake\tNewPlaylist\t1", "OK", "X\tCURRENTPLAYLIST", "2",
				"X\tGENREARTISTALBUM\tPop\tThe Tides\tSummer Mix\tAppend", "OK", "X\tPLAYLIST\tRoad Trip\tAppend", "OK", "X\tCURRENTPLAYLIST", "2,5,1,3",
				"X\tITEM\t9", "", "X\tREMOVE\t1", "OK", "X\tCURRENTPLAYLIST", "2,1,3",
				"X\tUSERADD\tMine\t3\t4\t6", "OK", "X\tUSERREMOVE\tMine\t4", "OK", "X\tUSERRENAME\tMine\tOurs", "OK",
				"X\tUSERPLAYLISTS", "Favourites,Road Trip," + ITunesPlugin.NRPlaylistName + ",Ours", "X\tPLAYLIST\tOurs", "3,6", "S\tMP.PlaylistPosition\t2", "OK");
			// An ITEM row holds the id, name, artist, album, length and file path.
			Assert.Equal("L\tITEM\n1\tMorning\tAnna Vale\tBlue Lake\t04:05\t" + TestLibrary.Dir + "\\01 Morning.mp3", remote.Ask("X", "ITEM", "1"));
			Assert.StartsWith("ERR", remote.Ask("X", "PLAYFILE", "/music/Loose.mp3", "Append"));
			Assert.StartsWith("ERR", remote.Ask("X", "PLAYFILES", "/music/Loose.mp3"));
			// COVER returns the cover's raw bytes, compared here after decoding with the same code
			// page.
			Assert.Equal(File.ReadAllText(Path.Combine(TestLibrary.Dir, "cover.jpg"), Encoding.GetEncoding(28591)), remote.Ask("X", "COVER"));
		}

		[Fact]
		public void UnknownCommandsGoToTheCustomHandlerAndBadRequestsGetErr()
		{
			Assert.Equal("OK", remote.Ask("X", "TOGGLE", "ShowVisualizations"));
			Assert.True(app.VisualsEnabled);
			Assert.Equal("OK", remote.Ask("HELLO"));
			Assert.StartsWith("ERR\t", remote.Ask("X", "ITEM"));
			Assert.StartsWith("ERR\t", remote.Ask("X", "ALBUM", "Blue Lake", "Sideways"));
			// An ERR reply does not end the session.
			Assert.Equal("OK", remote.Ask("X", "PLAY"));
		}
	}
}
