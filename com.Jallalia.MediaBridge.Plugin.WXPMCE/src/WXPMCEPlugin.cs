/*
 * Extends the Windows Media Player plugin with a single Media Center handler, which Initialize
 * creates after the base setup. Every instance that CreateInstance makes reads that handler.
 */
using System.Windows.Forms;
using Microsoft.MediaCenter.AddIn;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using com.Jallalia.MediaBridge.Service;
using com.Jallalia.MediaBridge.Plugin;
using com.Jallalia.MediaBridge.Plugin.WMP;
using WMPLib;
using Microsoft.Win32;

namespace com.Jallalia.MediaBridge.Plugin.WXPMCE
{
	/// <summary>
	/// Summary description for Plugin.
	/// </summary>
	public class WXPMCEPlugin: Plugin.WMP.Plugin
	{
		MediaCenterHandler					handler=null;
		
		public WXPMCEPlugin()
		{
		}

		public MediaCenterHandler MediaCenterHandler
		{
			get { return handler;  }
		}
		
		public override MBInstance CreateInstance()
		{
			return new WXPMCEPluginInstance(this,wmp_player);
		}

		public override bool Initialize(Form form)
		{
			bool ret=base.Initialize(form);

			// Instances copy this reference in their constructor, so an instance created before
			// Initialize holds null.
			handler=new MediaCenterHandler();
			return ret;
		}

		public override void Uninitialize()
		{
		}

		public override string Name
		{
			get { return "XP Media Center Edition"; }
		}
	}
}
