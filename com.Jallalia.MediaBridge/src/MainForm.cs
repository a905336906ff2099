using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using com.Jallalia.MediaBridge.Plugin;
using com.Jallalia.NetworkShared;

namespace com.Jallalia.MediaBridge
{
	/// <summary>
	/// The main window: runs the chosen plugin and the server, shows their state in a status line
	/// and the tray icon, and offers Settings and Exit.
	/// </summary>
	public class MainForm : Form
	{
		/// <summary>
		/// Posted by a plugin with wParam 1 while it is busy starting its player, 0 when done.
		/// </summary>
		public const int WorkingMessage = 0x8002;

		MediaBridgeResources resources;
		CachingPlugin[] plugins;
		internal Icon noClientsIcon, clientsIcon, workingIcon;
		internal Settings settings;
		internal CachingPlugin plugin;
		internal MBInstance instance;
		internal PSocketServer server;
		internal NotifyIcon tray = new NotifyIcon();
		internal Label status = new Label();
		internal Button settingsButton = new Button();
		internal Button exitButton = new Button();
		int clients;
		bool working;

		public MainForm(MediaBridgeResources resources, CachingPlugin[] plugins)
		{
			this.resources = resources;
			this.plugins = plugins;
			noClientsIcon = resources.NoClientsIcon;
			clientsIcon = resources.ClientsIcon;
			workingIcon = resources.WorkingIcon;

			Text = resources.ApplicationName;
			Icon = resources.ApplicationIcon;
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			ClientSize = new Size(320, 120);
			PictureBox header = new PictureBox();
			header.Image = resources.HeaderBitmap;
			header.SizeMode = PictureBoxSizeMode.StretchImage;
			header.SetBounds(0, 0, 320, 50);
			status.SetBounds(10, 56, 300, 20);
			settingsButton.Image = resources.SettingsButtonImage;
			settingsButton.ImageAlign = ContentAlignment.MiddleLeft;
			settingsButton.Text = "Settings";
			settingsButton.SetBounds(10, 84, 100, 28);
			settingsButton.Click += delegate { ShowSettings(); };
			exitButton.Image = resources.ExitButtonImage;
			exitButton.ImageAlign = ContentAlignment.MiddleLeft;
			exitButton.Text = "Exit";
			exitButton.SetBounds(210, 84, 100, 28);
			exitButton.Click += delegate { Exit(); };
			Controls.AddRange(new Control[] { header, status, settingsButton, exitButton });

			tray.Text = resources.ApplicationName;
			tray.Icon = noClientsIcon;
			tray.Visible = true;
			tray.DoubleClick += delegate { Show(); Activate(); };
		}

		/// <summary>
		/// Reads the settings, starts the chosen plugin with this window and the server for it.
		/// </summary>
		public void Start()
		{
			settings = Settings.Load(resources);
			plugin = null;
			foreach (CachingPlugin candidate in plugins)
				if (plugin == null || candidate.Name == settings.Plugin)
					plugin = candidate;
			if (plugin == null)
				throw new InvalidOperationException("No player plugin was found beside the program.");

			clients = 0;
			plugin.ShouldHidePlayer = settings.HidePlayer;
			plugin.Initialize(this);
			instance = plugin.CreateInstance();

			server = new PSocketServer(resources.ServerType, settings.Port);
			server.Address = IPAddress.Parse(settings.Address);
			server.ClientConnected += new ClientConnected(ClientConnected);
			server.ClientDisconnected += new ClientDisconnected(ClientDisconnected);
			server.Start();
			UpdateStatus();
		}

		/// <summary>
		/// Stops the server, waiting until its port is released, and uninitialises the plugin.
		/// </summary>
		public void StopAll()
		{
			server.Stop();
			while (!server.Stopped)
				Thread.Sleep(50);
			plugin.Uninitialize();
		}

		PSocketClient ClientConnected(PSocketServer server, Socket socket)
		{
			Interlocked.Increment(ref clients);
			UpdateStatus();
			return new Session(server, socket, plugin, instance);
		}

		void ClientDisconnected(PSocketClient client)
		{
			Interlocked.Decrement(ref clients);
			UpdateStatus();
		}

		void UpdateStatus()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(UpdateStatus));
				return;
			}
			status.Text = plugin.Name + ": " + clients + (clients == 1 ? " client" : " clients");
			tray.Icon = working ? workingIcon : (clients > 0 ? clientsIcon : noClientsIcon);
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WorkingMessage)
			{
				working = m.WParam != IntPtr.Zero;
				if (plugin != null)
					UpdateStatus();
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// Opens the settings dialog; on OK saves them and restarts plugin and server with them.
		/// </summary>
		public void ShowSettings()
		{
			string[] names = new string[plugins.Length];
			for (int i = 0; i < plugins.Length; i++)
				names[i] = plugins[i].Name;
			using (SettingsForm dialog = new SettingsForm(settings, names))
			{
				if (dialog.ShowDialog(this) != DialogResult.OK)
					return;
				dialog.Apply(settings);
			}
			settings.Save(resources);
			StopAll();
			Start();
		}

		/// <summary>
		/// Closes the window, which stops the server and the plugin and ends the program.
		/// </summary>
		public void Exit()
		{
			Close();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			StopAll();
			tray.Visible = false;
			base.OnFormClosed(e);
		}
	}
}
