using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using com.Jallalia.MediaBridge.Plugin;
using com.Jallalia.MediaBridge.Service;
using Microsoft.MediaCenter.AddIn;

namespace com.Jallalia.MediaBridge.Plugin.WXPMCE
{
	/// <summary>
	/// Reaches the add-in inside Media Center over IPC, sends Media Center's keyboard shortcuts,
	/// and remembers whether Media Center is in My Music (audio mode) and what it was last handed.
	/// </summary>
	public class MediaCenterHandler
	{
		const uint KeyUp = 2;
		static bool channelRegistered;

		/// <summary>
		/// Media Center's published keyboard shortcuts by name.
		/// </summary>
		static Hashtable keys = new Hashtable();

		/// <summary>
		/// The shortcuts that take Media Center to another page than My Music.
		/// </summary>
		static string[] pageKeys = { "Green Button", "My Photos", "My Movies", "My Videos", "My TV", "Live TV", "Recorded TV", "Guide" };

		AbstractHandler handler;
		bool audioMode;
		string[] lastList;

		static MediaCenterHandler()
		{
			keys["Green Button"] = new MCEKey(0x0D, false, false, true, true);
			keys["My Music"] = new MCEKey(0x4D, false, true, false, false);
			keys["My Photos"] = new MCEKey(0x49, false, true, false, false);
			keys["My Movies"] = new MCEKey(0x4D, true, true, false, false);
			keys["My Videos"] = new MCEKey(0x45, false, true, false, false);
			keys["My TV"] = new MCEKey(0x54, true, true, false, false);
			keys["Live TV"] = new MCEKey(0x54, false, true, false, false);
			keys["Recorded TV"] = new MCEKey(0x4F, false, true, false, false);
			keys["Guide"] = new MCEKey(0x47, false, true, false, false);
			keys["Play"] = new MCEKey(0x50, true, true, false, false);
			keys["Pause"] = new MCEKey(0x50, false, true, false, false);
			keys["Stop"] = new MCEKey(0x53, true, true, false, false);
			keys["Record"] = new MCEKey(0x52, false, true, false, false);
			keys["Fast Forward"] = new MCEKey(0x46, true, true, false, false);
			keys["Rewind"] = new MCEKey(0x42, true, true, false, false);
			keys["Skip"] = new MCEKey(0x46, false, true, false, false);
			keys["Replay"] = new MCEKey(0x42, false, true, false, false);
			keys["More Info"] = new MCEKey(0x44, false, true, false, false);
			keys["Mute"] = new MCEKey(0x77, false, false, false, false);
			keys["Volume Down"] = new MCEKey(0x78, false, false, false, false);
			keys["Volume Up"] = new MCEKey(0x79, false, false, false, false);
			keys["Channel Up"] = new MCEKey(0x21, false, false, false, false);
			keys["Channel Down"] = new MCEKey(0x22, false, false, false, false);
			keys["Back"] = new MCEKey(0x08, false, false, false, false);
			keys["OK"] = new MCEKey(0x0D, false, false, false, false);
			keys["Left"] = new MCEKey(0x25, false, false, false, false);
			keys["Up"] = new MCEKey(0x26, false, false, false, false);
			keys["Right"] = new MCEKey(0x27, false, false, false, false);
			keys["Down"] = new MCEKey(0x28, false, false, false, false);
		}

		public MediaCenterHandler()
		{
			lock (keys)
			{
				// Named, so that it stands beside the add-in's channel in one process.
				Hashtable properties = new Hashtable();
				properties["name"] = MediaBridgeAddIn.PortName + " client";
				if (!channelRegistered)
					ChannelServices.RegisterChannel(new IpcClientChannel(properties, null), false);
				channelRegistered = true;
			}
			handler = (AbstractHandler)Activator.GetObject(typeof(AbstractHandler), "ipc://" + MediaBridgeAddIn.PortName + "/" + MediaBridgeAddIn.ObjectUri);
		}

		/// <summary>
		/// True once Media Center was sent to My Music, false once sent elsewhere or handed video
		/// or pictures.
		/// </summary>
		public bool IsAudioMode
		{
			get { return audioMode; }
		}

		public int PlayMediaList(int type, string[] files, bool add)
		{
			if (type != 1)
				audioMode = false;
			if (add && lastList != null)
			{
				string[] list = new string[lastList.Length + files.Length];
				lastList.CopyTo(list, 0);
				files.CopyTo(list, lastList.Length);
				lastList = list;
			}
			else
				lastList = files;
			return handler.PlayMediaList(type, files, add);
		}

		public bool GoPage(Guid page, object parameters)
		{
			audioMode = (page == PageId.MyMusic);
			return handler.GoPage(page, parameters);
		}

		public int Dialog(string text, string caption, int dialogType, int timeout, bool isModal)
		{
			return handler.Dialog(text, caption, dialogType, timeout, isModal);
		}

		public int Volume
		{
			get { return handler.Volume; }
			set { handler.Volume = value; }
		}

		public bool Mute
		{
			get { return handler.Mute; }
			set { handler.Mute = value; }
		}

		public bool Playing
		{
			get { return handler.Playing; }
			set { handler.Playing = value; }
		}

		public int TrackTime
		{
			get { return handler.TrackTime; }
			set { handler.TrackTime = value; }
		}

		/// <summary>
		/// Presses the named shortcut with its modifiers; an unknown name is ignored.
		/// </summary>
		public void SendMCEKey(string name)
		{
			MCEKey key = (MCEKey)keys[name];
			if (key == null)
				return;
			if (name == "My Music")
				audioMode = true;
			else if (Array.IndexOf(pageKeys, name) >= 0)
				audioMode = false;
			byte[] modifiers = { (byte)(key.Ctrl ? 0x11 : 0), (byte)(key.Shift ? 0x10 : 0), (byte)(key.Alt ? 0x12 : 0), (byte)(key.Win ? 0x5B : 0) };
			foreach (byte modifier in modifiers)
				if (modifier != 0)
					NativeWindows.keybd_event(modifier, 0, 0, UIntPtr.Zero);
			NativeWindows.keybd_event((byte)key.Key, 0, 0, UIntPtr.Zero);
			NativeWindows.keybd_event((byte)key.Key, 0, KeyUp, UIntPtr.Zero);
			for (int ix = modifiers.Length - 1; ix >= 0; ix--)
				if (modifiers[ix] != 0)
					NativeWindows.keybd_event(modifiers[ix], 0, KeyUp, UIntPtr.Zero);
		}

		/// <summary>
		/// Item number of the list last handed to Media Center, or null.
		/// </summary>
		public MBItem GetMCEItem(int number)
		{
			if (lastList == null || number < 0 || number >= lastList.Length)
				return null;
			return new MCEItem(lastList[number]);
		}

		/// <summary>
		/// A file handed to Media Center; only its name and path are known here.
		/// </summary>
		class MCEItem : MBItem
		{
			string file;

			public MCEItem(string file)
			{
				this.file = file;
			}

			public MBItemType Type { get { return MBItemType.MEDIA; } }
			public bool IsFile { get { return !file.StartsWith("http://"); } }
			public string Filename { get { return file; } }
			public string UniqueKey { get { return file; } }
			public int Rating { get { return 0; } set { } }
			public string Artist { get { return ""; } }
			public string Album { get { return ""; } }
			public long Duration { get { return 0; } }
			public string Name { get { return Path.GetFileNameWithoutExtension(file); } }
			public string AlbumCover { get { return null; } }

			public string this[string param]
			{
				get { return param == "Track" ? Name : param == "Filename" ? file : param == "TrackLength" ? "00:00" : ""; }
			}

			public string GetAlbumCover(ImageSize size)
			{
				return null;
			}
		}
	}
}
