/*
 * Plays a playlist's items through either the inherited player or the Media Center handler. Play
 * collects the file names and picks a content type: 1 for audio, or 2 if any name ends in .WMV,
 * .MPG or .AVI. In audio mode, after the first play, audio goes through the base player and then
 * My Music is shown. Every other case hands the names to PlayMediaList.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using com.Jallalia.MediaBridge.Service;
using com.Jallalia.MediaBridge.Plugin;
using com.Jallalia.MediaBridge.Plugin.WMP;
using WMPLib;
using Microsoft.MediaCenter.AddIn;
using Microsoft.Win32;

namespace com.Jallalia.MediaBridge.Plugin.WXPMCE
{
	public class MCEPluginPlaylist: PluginPlaylist
	{
		/// <summary>
		/// This flag is static, so every playlist shares it. The Media Center branch clears it, and
		/// after that, audio in audio mode takes the base path.
		/// </summary>
		private static bool firstAudioPlay=true;
		public MCEPluginPlaylist(WXPMCEPluginInstance instance,
			WMPLib.IWMPPlayer4 player,
			IWMPMedia[] media) : base(instance,player,media)
		{
		}

		public override bool Play(PlayMode mode, int number)
		{
			ArrayList files=new ArrayList();
			int ctype=1;

			// -1 means the whole list; any other value indexes a single item.
			if (number==-1)
			{
				foreach(MBItem item in Items)
				{
					string file=item.Filename;
					files.Add(file);
					// One video name makes the whole list type 2; for example, a.mp3 and b.avi
					// give 2.
					if (file.ToUpper().EndsWith(".WMV") || file.ToUpper().EndsWith(".MPG") || file.ToUpper().EndsWith(".AVI"))
						ctype=2;
				}
			}
			else
			{
				string file=this.Items[number].Filename;
				if (file.ToUpper().EndsWith(".WMV") || file.ToUpper().EndsWith(".MPG") || file.ToUpper().EndsWith(".AVI"))
					ctype=2;
				files.Add(file);
			}


			if (ctype==1 && ((WXPMCEPluginInstance) instance).MediaCenterHandler.IsAudioMode && !firstAudioPlay)
			{
				bool ret=base.Play(mode,number);
				// A failing GoPage is ignored, so the key press still happens and the base result
				// is still returned.
				try
				{
					((WXPMCEPluginInstance) instance).MediaCenterHandler.GoPage(PageId.MyMusic,null);
				}
				catch (Exception)
				{
				}
				((WXPMCEPluginInstance) instance).MediaCenterHandler.SendMCEKey("My Music");
				return ret;
			}
			else
			{
				// NewPlaylist replaces the Media Center list; every other mode appends.
				bool append=false;
				if (mode==PlayMode.NewPlaylist)
					append=false;
				else
					append=true;

				string[] list=new string[files.Count];
				files.CopyTo(list);
				int ret=((WXPMCEPluginInstance) instance).MediaCenterHandler.PlayMediaList(ctype,list,append);
				firstAudioPlay=false;
				// Audio sent to Media Center also switches to My Music.
				if (ctype==1)
					((WXPMCEPluginInstance) instance).MediaCenterHandler.GoPage(PageId.MyMusic,null);

				// Reports success only when Media Center played something of the list.
				return ret>0;
			}
		}
	}
}
