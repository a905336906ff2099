/*
 * Connects the host to iTunes over COM and supplies the library tracks for caching. GetITunes
 * connects lazily the first time items are cached or an instance is created, and the same
 * iTunesApp object is passed to each PluginInstance. Initialize drops a connection that no longer
 * answers, so the next use reconnects. Uninitialize quits iTunes if this code launched it, and
 * otherwise releases the COM references.
 */
using System;

using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using MediaBridge = com.Jallalia.MediaBridge.Plugin;
using iTunesLib;

namespace com.Jallalia.MediaBridge.Plugin.iTunes
{
	public class Plugin : CachingPlugin
	{
		iTunesApp iTunes;
		Form parent;
		// needed so we can kill iTunes if necessary.
		IntPtr hwndToClose = IntPtr.Zero;
		
		public static String NRPlaylistName = "MediaBridge Playlist";
		public static Regex IllegalFileNameChars = new Regex("[\\/:*?\"<>|\\\\]");


		public Plugin()
		{}

	
		public void CleanPlaylists()
		{
			IITPlaylistCollection  playlists = iTunes.LibrarySource.Playlists;
			int count = playlists.Count;
			
			IITPlaylist cur_playlist = iTunes.CurrentPlaylist;

			// Walks backwards because Delete shifts later indexes; a working playlist survives
			// only while it is iTunes' current playlist.
			for(int ix=count;ix>=1;ix--)
			{
				IITPlaylist playlist = playlists.get_Item(ix);
				if(playlist.Name.Equals(NRPlaylistName))
					if (cur_playlist == null || playlist.playlistID != iTunes.CurrentPlaylist.playlistID)
						playlist.Delete();
			}
		}

		protected void GetITunes()
		{
			// wParam 1 tells the main form that work has started; the finally block posts 0
			// afterwards, even when connecting throws.
			NativeWindows.PostMessage(parent.Handle, MainForm.WorkingMessage, (UIntPtr)1u, IntPtr.Zero); 
			try 
			{
				IntPtr hwnd	= NativeWindows.FindWindow(null, "iTunes");
				iTunes = new iTunesLib.iTunesApp();
				CleanPlaylists();

				// No window before the COM object was created means that call launched iTunes; the
				// loop polls every 250 ms until the window appears, and only then is hwndToClose
				// set so Uninitialize will quit it.
				if (hwnd == IntPtr.Zero)
				{
					while (hwnd == IntPtr.Zero)
					{
						hwnd = NativeWindows.FindWindow(null, "iTunes");
						System.Threading.Thread.Sleep(250);
					}
				
					hwndToClose = hwnd;
					if (ShouldHidePlayer)
						iTunes.BrowserWindow.Minimized = true; 
				}

			}
			finally
			{
				NativeWindows.PostMessage(parent.Handle, MainForm.WorkingMessage, UIntPtr.Zero, IntPtr.Zero); 
			}
		}

		
		
		protected override  MBItem[] GetItemsToCache()
		{
			if (iTunes == null)
				GetITunes();
				
			IITTrackCollection  trackCollection = iTunes.LibraryPlaylist.Tracks;
			System.Collections.ArrayList al = new System.Collections.ArrayList();
			
			int tracksIx;
			int trackCount = trackCollection.Count;
			// Play-order indexes are 1-based, hence tracksIx+1.
			for(tracksIx = 0; tracksIx < trackCount; tracksIx ++)
				al.Add(new ITMediaItem(trackCollection.get_ItemByPlayOrder(tracksIx+1)));
			
			IITSourceCollection sources = iTunes.Sources;

			// Also adds the tracks of each library source's same-named playlist, unless it is the
			// library playlist read above.
			for (int i = 0; i < sources.Count; i++)
			{
				IITSource source = sources[i+1];
				if (source.Kind == ITSourceKind.ITSourceKindLibrary)
				{
					System.Console.WriteLine("ITSource : "+source.Name );
					IITPlaylistCollection playlists = source.Playlists;
					IITPlaylist playlist = playlists.get_ItemByName(source.Name);
					if (playlist != null && playlist.playlistID != iTunes.LibraryPlaylist.playlistID)
					{
						trackCollection = playlist.Tracks;
						trackCount = trackCollection.Count;
						for(tracksIx = 0; tracksIx < trackCount; tracksIx ++)
							al.Add(new ITMediaItem(trackCollection.get_ItemByPlayOrder(tracksIx+1)));
					}
				}
			}

			MBItem[] ret = new MBItem[al.Count];
			al.CopyTo(ret);

			return ret;

		}

		public override bool Initialize(Form form)
		{
			this.parent = form;
			if (iTunes != null)
			{
				// refresh
				try
				{
					// Reading any property works as a probe; a failure clears the field, so the
					// next GetITunes reconnects.
					int i = iTunes.SoundVolume;
				}
				catch (Exception)
				{
					 iTunes = null;
				}
			}
			return base.Initialize(form);
		}

		public override void Uninitialize()
		{
			if (iTunes != null) 
			{
				if(hwndToClose != IntPtr.Zero)
					iTunes.Quit();
				else
				{
					// garbage collect
					int rem = Marshal.ReleaseComObject(iTunes);
					// ReleaseComObject returns the remaining reference count, so the loop repeats
					// until none is left.
					while (rem > 0)
						rem = Marshal.ReleaseComObject(iTunes);

				}
			}
		}

		public override MBInstance CreateInstance()
		{
			if (iTunes == null)
				GetITunes();
				
			return new PluginInstance(this, this.iTunes);
		}

		public override string Name
		{
			get {return "iTunes"; }
		}





	}
}
