using System.Windows.Forms;
using WMPLib;

namespace com.Jallalia.MediaBridge.Plugin.WMP
{
	/// <summary>
	/// Windows Media Player, driven through its object model; the cache is its media collection.
	/// </summary>
	public class Plugin : CachingPlugin
	{
		protected IWMPPlayer4 wmp_player;

		/// <summary>
		/// Makes the player the first time; later calls refresh the cache.
		/// </summary>
		public override bool Initialize(Form form)
		{
			if (wmp_player == null)
				wmp_player = new WindowsMediaPlayer();
			return base.Initialize(form);
		}

		protected override MBItem[] GetItemsToCache()
		{
			IWMPPlaylist all = wmp_player.mediaCollection.getAll();
			MBItem[] items = new MBItem[all.count];
			for (int ix = 0; ix < all.count; ix++)
				items[ix] = new MediaItem(all.get_Item(ix));
			return items;
		}

		public override void Uninitialize()
		{
			if (wmp_player != null)
				wmp_player.close();
			wmp_player = null;
		}

		public override MBInstance CreateInstance()
		{
			return new PluginInstance(this, wmp_player);
		}

		public override string Name
		{
			get { return "Windows Media Player"; }
		}
	}
}
