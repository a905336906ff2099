/*
 * Presents a set of tracks to the host in one of two forms. One is a fixed list built from an
 * ArrayList of ITMediaItem by the filtering methods. The other is a live iTunes playlist whose
 * tracks are read on the first Items access and then kept. Play hands the chosen tracks to the
 * working playlist through the PluginInstance that created this object.
 */
using System;
using com.Jallalia.MediaBridge.Plugin;
using System.Collections;

using MediaBridge = com.Jallalia.MediaBridge.Plugin;
using iTunesLib;

namespace com.Jallalia.MediaBridge.Plugin.iTunes
{
	public class PluginPlaylist : MBPlaylist
	{
		IITPlaylist playlist;
		PluginInstance parent;
		MBItem[] items;

		public PluginPlaylist(PluginInstance parent, ArrayList al)
		{
			this.parent = parent;
			items = new ITMediaItem[al.Count];
			al.CopyTo(items);
		} 

		public PluginPlaylist(PluginInstance parent, IITPlaylist playlist)
		{
			this.playlist = playlist;
			this.parent = parent;
		}

		public MBItem[] Items
		{
			get {
				if (items == null && playlist != null)
				{
					IITTrackCollection tracks = playlist.Tracks;
					int count = tracks.Count;
					items = new ITMediaItem[count];

					for(int ix=0;ix<count;ix++)
						items[ix] = new ITMediaItem(tracks.get_ItemByPlayOrder(ix+1));
				} 
				return items;
			}
		}

		public MBItem this[int index]
		{
			get { return Items[index]; }
		}

		public bool Play(PlayMode mode)
		{
			return Play(mode, -1);
		}

		/// <summary>
		/// Plays item number, or all items for -1, through the working playlist: NewPlaylist
		/// empties it first and plays its first track; iTunes adds only at the end, so the other
		/// modes append to it.
		/// </summary>
		public bool Play(PlayMode mode, int number)
		{
			iTunesApp iTunes = parent.iTunesApp;
			IITUserPlaylist nrPlaylist = (IITUserPlaylist)iTunes.LibrarySource.Playlists.get_ItemByName(Plugin.NRPlaylistName);
			if (nrPlaylist == null)
				nrPlaylist = (IITUserPlaylist)iTunes.CreatePlaylist(Plugin.NRPlaylistName);

			if (mode == PlayMode.NewPlaylist)
				for (int ix = nrPlaylist.Tracks.Count; ix >= 1; ix--)
					nrPlaylist.Tracks.get_ItemByPlayOrder(ix).Delete();

			// number is 0-based into Items, and each item must be an ITMediaItem for the foreach
			// cast to succeed.
			MBItem[] toAdd = (number == -1) ? Items : new MBItem[] { Items[number] };
			foreach (ITMediaItem item in toAdd)
			{
				object track = item.ITunesTrack;
				nrPlaylist.AddTrack(ref track);
			}

			// Only NewPlaylist starts playback, from the first track; the other modes append and
			// still return true.
			if (mode == PlayMode.NewPlaylist && nrPlaylist.Tracks.Count > 0)
				nrPlaylist.Tracks.get_ItemByPlayOrder(1).Play();
			return true;
		}
	}
	
}
