/*
 * Adapts an iTunes user playlist to the host. Add passes each ITMediaItem's track to AddTrack.
 * Remove deletes every entry whose database ID string equals an item's UniqueKey, scanning
 * backwards so that deletions keep lower indexes valid.
 */
using com.Jallalia.MediaBridge.Plugin;

using MediaBridge = com.Jallalia.MediaBridge.Plugin;
using iTunesLib;

namespace com.Jallalia.MediaBridge.Plugin.iTunes
{
	public class UserPlaylist : MBUserPlaylist
	{
		IITUserPlaylist playlist;

		public UserPlaylist(IITUserPlaylist playlist)
		{
			this.playlist = playlist;
		}

		public void Remove(MBItem[] items)
		{
			foreach(MBItem item in items)
			{
				IITTrackCollection tracks = playlist.Tracks;
				for(int ix=tracks.Count;ix>=1;ix--)
				{
					IITTrack track = tracks.get_ItemByPlayOrder(ix);
					if (System.Convert.ToString(track.TrackDatabaseID).Equals(item.UniqueKey))
						track.Delete();
				}
			}
		}

		public string Name
		{
			get {return playlist.Name; }
			set {playlist.Name = value; }
		}

		public void Add(MBItem[] items, PlaylistAddPosition position)
		{
			foreach(MBItem tmp in items)
			{
				ITMediaItem item = (ITMediaItem)tmp;

				object itm = item.ITunesTrack;
				playlist.AddTrack(ref itm);
				
			}
		}
	}
}
