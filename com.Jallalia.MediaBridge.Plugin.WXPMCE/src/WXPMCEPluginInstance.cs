/*
 * Splits player control between the inherited player and the Media Center handler. Most members
 * check IsAudioMode and use the base in audio mode and the handler otherwise. Outside audio mode,
 * the current list is at most the one item from GetMCEItem(0). Mute always goes to the handler,
 * while shuffle and continuous always stay with the base. Custom commands map their names onto key
 * sends, pages and dialogs.
 */
using System;
using System.IO;
using System.Windows.Forms;
using com.Jallalia.MediaBridge;
using com.Jallalia.MediaBridge.Plugin;
using com.Jallalia.MediaBridge.Plugin.WMP;
using WMPLib;
using Microsoft.MediaCenter.AddIn;
using Microsoft.Win32;

namespace com.Jallalia.MediaBridge.Plugin.WXPMCE
{
	public class WXPMCEPluginInstance : Plugin.WMP.PluginInstance, CustomHandler, FunctionPlayFileList
	{
		MediaCenterHandler					mce_handler;
		
		public MediaCenterHandler MediaCenterHandler
		{
			get { return mce_handler;  }
		}
		
		public WXPMCEPluginInstance(WXPMCEPlugin parent,WMPLib.IWMPPlayer4 player) : base(parent, player)
		{
			// This shares the plugin's handler, which is null if the plugin was not initialized
			// first.
			mce_handler=parent.MediaCenterHandler;
		}

		public override MBItem GetCurrentPlaylistItem(int number)
		{
			// Outside audio mode, the number is passed straight to GetMCEItem.
			if (MediaCenterHandler.IsAudioMode)
				return base.GetCurrentPlaylistItem(number);
			else
				return MediaCenterHandler.GetMCEItem(number);
		}


		public override MBPlaylist NewPlaylist(IWMPMedia[] media)
		{
			// Playlists made here are MCEPluginPlaylist, so their Play can route through Media
			// Center.
			return new MCEPluginPlaylist(this,player,media);
		}

		public void CallCustomCommand(CustomCommand command) 
		{
			switch (command.CommandName)
			{
				case "MCE.Go":
				// Home sends the Green Button key, and the three My pages send their own name; any
				// other value does nothing.
				switch(command.Parameters[0])
				{
					case "Home":
						mce_handler.SendMCEKey("Green Button");
						break;
					case "My Music":
					case "My Photos":
					case "My Movies":
						mce_handler.SendMCEKey(command.Parameters[0]);
						break;
				}
				break;
				case "MCE.Key":
				mce_handler.SendMCEKey(command.Parameters[0]);
				break;
				case "S":
					// Only MP.ShowVisualizations with Parameters[1] equal to "1" acts, by opening
					// the visualizations page.
					switch (command.Parameters[0])
					{
						case "MP.ShowVisualizations":
							if (command.Parameters[1].Equals("1"))
								MediaCenterHandler.GoPage(PageId.Visualizations,":");
							break;
					}
					break;
				case "X":
						if (command.Parameters[0].Equals("TOGGLE"))
						{
							switch (command.Parameters[1])
							{
								case "ShowVisualizations":
									break;
								case "VisualizationsFullScreen":
									break;
							}
						}
						else if (command.Parameters[0].Equals("SHOWDIALOG"))
						{
							// Parameters[1] is the text and Parameters[2] the caption, so
							// SHOWDIALOG needs three parameters.
							MediaCenterHandler.Dialog(command.Parameters[1],command.Parameters[2],1,0,false);
						}
						break;

			}
		}

		public CustomVariable[] CustomIdle()
		{
			// Returns an empty array, not null.
			return new CustomVariable[0];
		}

	 
	 
		public override int Volume 
		{
			get 
			{
				if (MediaCenterHandler.IsAudioMode)
					return base.Volume;
				else
					return MediaCenterHandler.Volume;
			}
			set 
			{
				if (MediaCenterHandler.IsAudioMode)
					base.Volume=value;
				else
					MediaCenterHandler.Volume=value;
			}
		}

		public override bool Mute
		{
			// Unlike Volume, mute goes to the handler in both modes.
			get { return MediaCenterHandler.Mute; }
			set { MediaCenterHandler.Mute=value; }
		}

		public override bool ShuffleState
		{
			get { return base.ShuffleState; }
			set { base.ShuffleState=value; }
		}

		public override bool ContinuousState
		{
			get { return base.ContinuousState; }
			set { base.ContinuousState=value; }
		}

		public override bool PlayState
		{
			get 
			{
				if (MediaCenterHandler.IsAudioMode)
					return base.PlayState;
				else
					return MediaCenterHandler.Playing;
			}
			set 
			{
				if (MediaCenterHandler.IsAudioMode)
					base.PlayState=value;
				else
					MediaCenterHandler.Playing=value;
			}
		}
		public override long TrackPosition 
		{
			get 
			{
				if (MediaCenterHandler.IsAudioMode)
					return base.TrackPosition;
				else
					return MediaCenterHandler.TrackTime;
			}
			set 
			{
				if (MediaCenterHandler.IsAudioMode)
					base.TrackPosition=value;
				else
					MediaCenterHandler.TrackTime=(int) value;
			}
		}
		public override int PlaylistPosition
		{
			get
			{
				// Outside audio mode, the position reads as 0 and the setter does nothing.
				if (MediaCenterHandler.IsAudioMode)
					return base.PlaylistPosition;
				else
					return 0;
			}
			set
			{
				if (MediaCenterHandler.IsAudioMode)
					base.PlaylistPosition=value;
			}

		}

		public override int CurrentPlaylistLength
		{
			get
			{
				if (MediaCenterHandler.IsAudioMode)
					return base.CurrentPlaylistLength;
				else
				{
					// Outside audio mode, the length is 1 when Media Center reports a current
					// item, else 0.
					if (MediaCenterHandler.GetMCEItem(0)!=null)
						return 1;
					else
						return 0;

				}
			}
		}

		public override MBItem[] CurrentPlaylist
		{
			get
			{
				if (MediaCenterHandler.IsAudioMode)
					return base.CurrentPlaylist;
				else 
				{
					MBItem ret=MediaCenterHandler.GetMCEItem(0);
					if (ret!=null)
					{
						MBItem[] list=new MBItem[1];
						list[0]=MediaCenterHandler.GetMCEItem(0);
						return list;
					}
					else
						return new MBItem[0];
				}
			}
		}

		public override bool PlayFile(string path, PlayMode mode, int param) 
		{
			string p=path.ToLower();
			int	   ctype=1;

            // The lowercased path decides the type: clip.DVR-MS gives 2, photo.JPG gives 9, and
            // anything else stays 1.
            if (p.EndsWith(".mpg") || p.EndsWith(".wmv") || p.EndsWith(".avi"))
				ctype=2;
            else if (p.EndsWith(".dvr-ms"))
                ctype = 2;
            else if (p.EndsWith(".bmp") || p.EndsWith(".jpg") || p.EndsWith(".png") || p.EndsWith(".gif"))
				ctype=9;
			else if (p.StartsWith("http://"))
			{
				// Plain http addresses go straight to Media Center as audio and replace its list,
				// whatever the mode.
				return MediaCenterHandler.PlayMediaList(1, new string[]{path},false)>0;
			}
			
			// Only audio in audio mode uses the base player; on the handler path, mode and param
			// are not passed on.
			if (ctype==1 && MediaCenterHandler.IsAudioMode)
				return base.PlayFile(path,mode,param);
			else
			{
				return MediaCenterHandler.PlayMediaList(ctype, new string[]{path},false)>0;
			}
		}

		public override bool PlayLibrary(string path, int which, PlayMode mode)
		{
			return base.PlayLibrary(path,which,mode);
		}

		public override MBItem CurrentItem 
		{ 
			get 
			{
				if (MediaCenterHandler.IsAudioMode)
					return base.CurrentItem;
				else
				{
					return MediaCenterHandler.GetMCEItem(0);
				}
			}
		}

		public void PlayFiles(string[] path) 
		{
			// Empty input does nothing.
			if (path.Length==0)
				return;

			int	   ctype=1;
			string first=null;

			// Handle directories
			for (int i=0; i<path.Length; i++)
			{
				// is a directory?
				if (!Directory.Exists(path[i]))
				{
					first=path[i];
					break;
				}
				else
				{
					string []files=Directory.GetFiles(path[i]);
				}
			}

			// When every entry is a directory, the first file of the first directory decides the
			// type; an empty directory ends the call.
			if (first==null)
			{
				string []files=Directory.GetFiles(path[0]);
				if (files.Length==0)
					return;
				first=files[0];
			}

			first=first.ToUpper();
			// handle audio
			if (first.EndsWith("MP3") || first.EndsWith("WMA"))
			{
				// The first file replaces the list and the rest append, so they play in the order
				// given.
				for (int i=0; i<path.Length; i++)
				{
					// The first file replaces the list and the rest append, so they play in the
					// order given.
					base.PlayFile(path[i], (i==0)?PlayMode.NewPlaylist:PlayMode.Append,i);
				}
			}
			else
			{
				// For example, C:\a.JPG, upper-cased, gives type 9.
				if (first.EndsWith(".MPG") || first.EndsWith(".WMV") || first.EndsWith(".AVI") || first.EndsWith(".DVR-MS"))
					ctype=2;
				else if (first.EndsWith(".BMP") || first.EndsWith(".JPG") || first.EndsWith(".PNG") || first.EndsWith(".GIF"))
					ctype=9;
				// The whole path array, directories included, goes to Media Center as one list
				// that replaces the current one.
				MediaCenterHandler.PlayMediaList(ctype, path,false);
			}
		}
	}
}
