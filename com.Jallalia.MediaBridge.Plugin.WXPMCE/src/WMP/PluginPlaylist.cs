using WMPLib;

namespace com.Jallalia.MediaBridge.Plugin.WMP
{
	/// <summary>
	/// A fixed list of Windows Media Player items.
	/// </summary>
	public class PluginPlaylist : MBPlaylist
	{
		protected PluginInstance instance;
		protected IWMPPlayer4 player;
		IWMPMedia[] media;

		public PluginPlaylist(PluginInstance instance, IWMPPlayer4 player, IWMPMedia[] media)
		{
			this.instance = instance;
			this.player = player;
			this.media = media;
		}

		public MBItem[] Items
		{
			get
			{
				MBItem[] items = new MBItem[media.Length];
				for (int ix = 0; ix < media.Length; ix++)
					items[ix] = new MediaItem(media[ix]);
				return items;
			}
		}

		public MBItem this[int index]
		{
			get { return new MediaItem(media[index]); }
		}

		public bool Play(PlayMode mode)
		{
			return Play(mode, -1);
		}

		/// <summary>
		/// Plays item number, or all items for -1, with the player's current playlist.
		/// </summary>
		public virtual bool Play(PlayMode mode, int number)
		{
			return instance.AddToPlaylist(number == -1 ? media : new IWMPMedia[] { media[number] }, mode);
		}
	}
}
