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
	/// A remote on 127.0.0.1: sends framed requests and keeps the variables pushed to it.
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

		byte[] Read(int count)
		{
			byte[] buffer = new byte[count];
			for (int got = 0; got < count; )
				got += socket.Receive(buffer, got, count - got, SocketFlags.None);
			return buffer;
		}

		/// <summary>
		/// The next message that is not a pushed variable.
		/// </summary>
		public byte[] AskBytes(params string[] fields)
		{
			byte[] request = Encoding.UTF8.GetBytes(string.Join("\t", fields));
			socket.Send(BitConverter.GetBytes(request.Length));
			socket.Send(request);
			while (true)
			{
				byte[] message = Read(BitConverter.ToInt32(Read(4), 0));
				string text = Encoding.UTF8.GetString(message);
				if (!text.StartsWith("S\t"))
					return message;
				Pushed[text.Split('\t')[1]] = text.Split('\t')[2];
			}
		}

		public string Ask(params string[] fields)
		{
			return Encoding.UTF8.GetString(AskBytes(fields));
		}

		/// <summary>
		/// Waits until the last push of name gives value; returns the last value pushed.
		/// </summary>
		public string WaitFor(string name, string value)
		{
			for (int i = 0; i < 50 && (!Pushed.ContainsKey(name) || Pushed[name] != value); i++)
				while (socket.Poll(100000, SelectMode.SelectRead))
				{
					string[] push = Encoding.UTF8.GetString(Read(BitConverter.ToInt32(Read(4), 0))).Split('\t');
					Pushed[push[1]] = push[2];
				}
			return Pushed.ContainsKey(name) ? Pushed[name] : null;
		}

		public void Dispose()
		{
			socket.Close();
		}
	}

	/// <summary>
	/// Runs the program's window on its own thread, as Main does, with the settings written to
	/// the registry and the plugins found beside the test assembly.
	/// </summary>
	public class ProgramFixture : IDisposable
	{
		public MediaBridgeResources Resources = new DefaultResources();
		public MainForm Form;
		public Thread UI;
		public int Port = NetworkTests.FreePort();

		public ProgramFixture(string plugin)
		{
			TestLibrary.Write();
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
				started.Set();
				Application.Run(Form);
			});
			UI.SetApartmentState(ApartmentState.STA);
			UI.Start();
			started.WaitOne();
		}

		public T OnUI<T>(Func<T> get)
		{
			return (T)Form.Invoke(get);
		}

		public void Dispose()
		{
			if (UI.IsAlive)
			{
				Form.BeginInvoke(new MethodInvoker(Form.Exit));
				UI.Join();
			}
		}
	}

	public class ProgramTests : IDisposable
	{
		ProgramFixture program = new ProgramFixture("iTunes");

		public void Dispose()
		{
			program.Dispose();
		}

		[Fact]
		public void StartRunsTheChosenPluginAndServesOnTheConfiguredAddress()
		{
			MainForm form = program.Form;
			Assert.Equal("iTunes", form.plugin.Name);
			Assert.True(form.plugin.ShouldHidePlayer);
			Assert.Equal(6, form.plugin.CachedItems.Length / 2);
			Assert.Equal(IPAddress.Loopback, form.server.Address);
			using (RemoteClient remote = new RemoteClient(program.Port))
				Assert.Equal("OK", remote.Ask("X", "PLAY"));
			Assert.Equal(1, NetworkTests.Discover("C", "S.MediaBridge " + Dns.GetHostName() + " " + program.Port));
		}

		[Fact]
		public void WindowShowsTheClientsAndTheWorkingState()
		{
			MainForm form = program.Form;
			Assert.Equal("MediaBridge", form.Text);
			Assert.NotNull(form.Icon);
			Assert.Same(form.noClientsIcon, form.tray.Icon);
			using (RemoteClient remote = new RemoteClient(program.Port))
			{
				Assert.True(NetworkTests.WaitFor(() => program.OnUI(() => form.tray.Icon) == form.clientsIcon));
				Assert.Equal("iTunes: 1 client", program.OnUI(() => form.status.Text));
			}
			Assert.True(NetworkTests.WaitFor(() => program.OnUI(() => form.tray.Icon) == form.noClientsIcon));

			Post(form, 1);
			Assert.True(NetworkTests.WaitFor(() => program.OnUI(() => form.tray.Icon) == form.workingIcon));
			Post(form, 0);
			Assert.True(NetworkTests.WaitFor(() => program.OnUI(() => form.tray.Icon) == form.noClientsIcon));
		}

		// Posts the plugins' working message to the window through Mono's own message queue.
		static void Post(MainForm form, int wParam)
		{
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
			form.BeginInvoke(new MethodInvoker(form.ShowSettings));
			Assert.True(NetworkTests.WaitFor(() => program.OnUI(() => Application.OpenForms.OfType<SettingsForm>().Any())));
			program.OnUI(() =>
			{
				SettingsForm dialog = Application.OpenForms.OfType<SettingsForm>().Single();
				Assert.Equal("127.0.0.1", dialog.address.Text);
				dialog.port.Text = newPort.ToString();
				dialog.hidePlayer.Checked = false;
				dialog.ok.PerformClick();
				return 0;
			});
			Assert.True(NetworkTests.WaitFor(() => program.OnUI(() => form.server.Port) == newPort));
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(program.Resources.RegistrationRoot))
			{
				Assert.Equal(newPort, key.GetValue("Port"));
				Assert.Equal(0, key.GetValue("HidePlayer"));
				Assert.Equal("iTunes", key.GetValue("Plugin"));
			}
			Assert.False(form.plugin.ShouldHidePlayer);
			using (RemoteClient remote = new RemoteClient(newPort))
				Assert.Equal("OK", remote.Ask("X", "STOP"));
			Assert.Throws<SocketException>(() => new RemoteClient(program.Port));
		}

		[Fact]
		public void ExitStopsTheServerAndThePlayer()
		{
			Assert.NotEqual(IntPtr.Zero, Windows.FindWindow(null, "iTunes"));
			program.Form.BeginInvoke(new MethodInvoker(program.Form.Exit));
			Assert.True(program.UI.Join(10000));
			Assert.True(program.Form.server.Stopped);
			Assert.Equal(IntPtr.Zero, Windows.FindWindow(null, "iTunes"));
		}
	}
}
