using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using com.Jallalia.MediaBridge.Plugin.WXPMCE;
using Microsoft.MediaCenter.AddIn;

namespace com.Jallalia.MediaBridge.Service
{
	/// <summary>
	/// The add-in that runs inside Media Center: while Media Center runs it, it serves
	/// AbstractHandler on the IPC channel MediaCenterHandler reaches.
	/// </summary>
	public class MediaBridgeAddIn : AbstractHandler, IAddInModule, IAddInEntryPoint
	{
		public const string PortName = "MediaBridge";
		public const string ObjectUri = "Handler";

		AddInHost host;
		ManualResetEvent stopped = new ManualResetEvent(false);

		public void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo)
		{
		}

		public void Uninitialize()
		{
			// Lets the wait in Launch return, so the handler and its channel are withdrawn when
			// Media Center unloads the add-in.
			stopped.Set();
		}

		/// <summary>
		/// Publishes the handler and serves it until Media Center uninitialises the add-in.
		/// </summary>
		public void Launch(AddInHost host)
		{
			this.host = host;
			IpcServerChannel channel = new IpcServerChannel(PortName + " server", PortName);
			ChannelServices.RegisterChannel(channel, false);
			RemotingServices.Marshal(this, ObjectUri);
			// Launch must not return while serving; this thread stays blocked here until
			// Uninitialize.
			stopped.WaitOne();
			// The object is withdrawn before the channel that carries calls to it is unregistered.
			RemotingServices.Disconnect(this);
			ChannelServices.UnregisterChannel(channel);
		}

		/// <summary>
		/// Served for as long as Media Center runs the add-in.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		MediaCenterEnvironment Environment
		{
			get { return host.MediaCenterEnvironment; }
		}

		public override int PlayMediaList(int type, string[] files, bool add)
		{
			// 2 gives video and 9 pictures; every other type, including 0, is played as audio.
			MediaType mediaType = (type == 2) ? MediaType.Video : (type == 9) ? MediaType.Picture : MediaType.Audio;
			int played = 0;
			for (int ix = 0; ix < files.Length; ix++)
				if (Environment.PlayMedia(mediaType, files[ix], add || ix > 0))
					played++;
			return played;
		}

		public override int Volume
		{
			get { return Environment.AudioMixer.Volume; }
			set { Environment.AudioMixer.Volume = value; }
		}

		public override bool GoPage(Guid guidPageId, object pageParameters)
		{
			return Environment.NavigateToPage(guidPageId, pageParameters);
		}

		public override int Dialog(string text, string caption, int dialogType, int timeout, bool isModal)
		{
			return Environment.Dialog(text, caption, dialogType, timeout, isModal);
		}

		public override bool Mute
		{
			get { return Environment.AudioMixer.Mute; }
			set { Environment.AudioMixer.Mute = value; }
		}

		public override bool Playing
		{
			get { return Environment.Transport.PlayState == PlayState.Playing; }
			set { Environment.Transport.PlayState = value ? PlayState.Playing : PlayState.Paused; }
		}

		public override int TrackTime
		{
			// The cast drops the fraction: 83.9 seconds reads as 83.
			get { return (int)Environment.Transport.Position.TotalSeconds; }
			set { Environment.Transport.Position = TimeSpan.FromSeconds(value); }
		}
	}
}
