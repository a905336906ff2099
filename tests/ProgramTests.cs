using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MediaBridge.Stubs;
using Microsoft.Win32;
using Xunit;

namespace com.Jallalia.MediaBridge.Tests
{
	/// <summary>
	/// Messages are a 4-byte length, then tab-separated fields. Requests go out in UTF-8, and
	/// replies are decoded with code page 28591.
	/// </summary>
	public class RemoteClient : IDisposable
	{
		Socket socket;
		public Dictionary<string, string> Pushed = new Dictionary<string, string>();

		public RemoteClient(int port)
		{
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Connect(IPAddress.Loopback, port);
		}

		string Next()
		{
			byte[] length = new byte[4];
			socket.Receive(length, 4, SocketFlags.None);
			byte[] message = new byte[BitConverter.ToInt32(length, 0)];
			for (int got = 0; got < message.Length; )
				got += socket.Receive(message, got, message.Length - got, SocketFlags.None);
			string text = Encoding.GetEncoding(28591).GetString(message);
			string[] push = text.Split('\t');
			if (push[0] == "S")
				Pushed[push[1]] = push[2];
			// "S" messages are pushed variable changes. They are recorded and skipped, so Ask
			// returns the actual answer.
			return push[0] == "S" ? null : text;
		}

		public string Ask(params string[] fields)
		{
			byte[] request = Encoding.UTF8.GetBytes(string.Join("\t", fields));
			socket.Send(BitConverter.GetBytes(request.Length));
			socket.Send(request);
			string reply;
			while ((reply = Next()) == null)
				;
			return reply;
		}

		public string WaitFor(string name, string value)
		{
			// Up to 50 rounds of draining pushes, each poll waiting up to 100 ms. The last value
			// seen is returned even if it differs.
			for (int i = 0; i < 50 && (!Pushed.ContainsKey(name) || Pushed[name] != value); i++)
				while (socket.Poll(100000, SelectMode.SelectRead))
					Next();
			return Pushed.ContainsKey(name) ? Pushed[name] : null;
		}

		public void Dispose()
		{
			socket.Close();
		}
	}

	public class ProgramFixture : IDisposable
	{
		public MediaBridgeResources Resources = new DefaultResources();
		public MainForm Form;
		public Thread UI;
		public int Port = NetworkTests.FreePort();

		public ProgramFixture(string plugin)
		{
			TestLibrary.Write();
			// Settings go to the per-user registry before the form starts, so it reads the plugin,
			// port, address and hidden player from there.
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Resources.RegistrationRoot))
			{
				key.SetValue("Plugin", plugin);
				key.SetValue("Port", Port);
				key.SetValue("Address", "127.0.0.1");
				key.SetValue("HidePlayer", 1);
			}
			ManualResetEvent started = new ManualResetEvent(false);
			UI = new Thread(() =>
			{
				Form = new MainForm(Resources, Program.LoadPlugins(AppDomain.CurrentDomain.BaseDirectory));
				Form.Start();
				// Shown fires only once Application.Run shows the form, so hooking it after Start
				// still catches it.
				Form.Shown += delegate { started.Set(); };
				Application.Run(Form);
			});
			// The form and its message loop need their own STA thread; the constructor waits for
			// the form to show.
			UI.SetApartmentState(ApartmentState.STA);
			UI.Start();
			started.WaitOne();
		}

		public T OnUI<T>(Func<T> get)
		{
			// Controls are read on the UI thread; Invoke blocks until the value comes back.
			return (T)Form.Invoke(get);
		}

		public void Dispose()
		{
			// A test may already have exited the form, so Exit is queued only while the thread
			// lives.
			if (UI.IsAlive)
			{
				Form.BeginInvoke(new MethodInvoker(Form.Exit));
				UI.Join();
			}
		}
	}

	public class ProgramTests : IDisposable
	{
		ProgramFixture program = new ProgramFixture("WinAmp");

		public void Dispose()
		{
			program.Dispose();
		}

		[Fact]
		public void StartRunsTheChosenPluginAndServesOnTheConfiguredAddress()
		{
			MainForm form = program.Form;
			Assert.Equal("WinAmp", form.plugin.Name);
			Assert.True(form.plugin.ShouldHidePlayer);
			Assert.Equal(IPAddress.Loopback, form.server.Address);
			using (RemoteClient remote = new RemoteClient(program.Port))
			{
				Assert.Equal("OK", remote.Ask("X", "PLAY"));
				// Under WinAmp an unknown request answers ERR; under iTunes the same request goes
				// to the custom handler.
				Assert.StartsWith("ERR\t", remote.Ask("HELLO"));
				Assert.StartsWith("ERR\t", remote.Ask("X", "NOPE"));
			}
			// A bare "C" is answered too; only the first letter is checked.
			Assert.Equal(1, NetworkTests.Discover("C", "S.MediaBridge " + Dns.GetHostName() + " " + program.Port));
		}

		[Fact]
		public void WindowShowsTheClientsAndTheWorkingState()
		{
			MainForm form = program.Form;
			Assert.Equal("MediaBridge", form.Text);
			Assert.NotNull(form.Icon);
			using (RemoteClient remote = new RemoteClient(program.Port))
			{
				Assert.True(TrayShows(form.clientsIcon));
				Assert.Equal("WinAmp: 1 client", program.OnUI(() => form.status.Text));
			}
			Assert.True(TrayShows(form.noClientsIcon));

			// wParam 1 shows the working icon. 0 returns to the icon for the current client count,
			// none here.
			Post(form, 1);
			Assert.True(TrayShows(form.workingIcon));
			Post(form, 0);
			Assert.True(TrayShows(form.noClientsIcon));
		}

		bool TrayShows(System.Drawing.Icon icon)
		{
			return NetworkTests.WaitFor(() => program.OnUI(() => program.Form.tray.Icon) == icon);
		}

		static void Post(MainForm form, int wParam)
		{
			// Posts through the WinForms internal XplatUI type, so the message is handled later on
			// the UI thread; TrayShows waits for it.
			Type xplatUI = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI");
			Type msg = typeof(Form).Assembly.GetType("System.Windows.Forms.Msg");
			xplatUI.GetMethod("PostMessage", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null)
				.Invoke(null, new object[] { form.Handle, Enum.ToObject(msg, MainForm.WorkingMessage), (IntPtr)wParam, IntPtr.Zero });
		}

		[Fact]
		public void SettingsAreSavedAndRestartPluginAndServer()
		{
			MainForm form = program.Form;
			int newPort = NetworkTests.FreePort();
			// The settings dialog blocks its caller, so it is queued, and the test waits for it to
			// open.
			form.BeginInvoke(new MethodInvoker(form.ShowSettings));
			Assert.True(NetworkTests.WaitFor(() => program.OnUI(() => Application.OpenForms.OfType<SettingsForm>().Any())));
			program.OnUI(() =>
			{
				SettingsForm dialog = Application.OpenForms.OfType<SettingsForm>().Single();
				dialog.port.Text = newPort.ToString();
				dialog.hidePlayer.Checked = false;
				dialog.ok.PerformClick();
				// OnUI needs a result.
				return 0;
			});
			Assert.True(NetworkTests.WaitFor(() => program.OnUI(() => form.server.Port) == newPort));
			Assert.False(form.plugin.ShouldHidePlayer);
			using (RemoteClient remote = new RemoteClient(newPort))
				Assert.Equal("OK", remote.Ask("X", "STOP"));
			// The old port no longer accepts connections.
			Assert.Throws<SocketException>(() => new RemoteClient(program.Port));
		}

		[Fact]
		public void ExitStopsTheServerAndThePlayer()
		{
			Assert.NotEqual(IntPtr.Zero, Windows.FindWindow("Winamp v1.x", null));
			program.Form.BeginInvoke(new MethodInvoker(program.Form.Exit));
			Assert.True(program.UI.Join(10000));
			Assert.True(program.Form.server.Stopped);
			Assert.Equal(IntPtr.Zero, Windows.FindWindow("Winamp v1.x", null));
		}
	}
}
