using com.Jallalia.MediaBridge.Plugin;

using MediaBridge = com.Jallalia.MediaBridge.Plugin;
using iTunesLib;

namespace com.Jallalia.MediaBridge.Plugin.iTunes
{
	/// <summary>
	/// Wraps an editable iTunes user playlist for the host.
	/// </summary>
	public class UserPlaylist : MBUserPlaylist
	{
		IITUserPlaylist playlist;

		public UserPlaylist(IITUserPlaylist playlist)
		{
			this.playlist = playlist;
		}

		public void Remove(MBItem[] items)
		{

		}

		public string Name
		{
			get {return playlist.Name; }
			set {playlist.Name = value; }
		}

		public void Add(MBItem[] items, PlaylistAddPosition postion)
		{
			foreach(MBItem tmp in items)
			{
				// Only items made by this plugin can be added; any other item type makes the cast
				// throw.
				ITMediaItem item = (ITMediaItem)tmp;

				object itm = item.ITunesTrack;
				// AddTrack takes the track as a by-ref object, hence the local.
				playlist.AddTrack(ref itm);
				
			}
		}
	}
}
