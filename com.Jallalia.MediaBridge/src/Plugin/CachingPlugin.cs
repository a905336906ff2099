using System;
using System.Windows.Forms;

namespace com.Jallalia.MediaBridge.Plugin
{
	/// <summary>
	/// A player plugin that keeps the player's library in memory for browsing and lookups by key.
	/// </summary>
	public abstract class CachingPlugin
	{
		protected Form form;
		MBItem[] cachedItems = new MBItem[0];
		bool shouldHidePlayer;

		public abstract string Name { get; }

		/// <summary>
		/// Set by the program from its settings before Initialize.
		/// </summary>
		public bool ShouldHidePlayer
		{
			get { return shouldHidePlayer; }
			set { shouldHidePlayer = value; }
		}

		public MBItem[] CachedItems
		{
			get { return cachedItems; }
		}

		/// <summary>
		/// Keeps the main form and fills the cache; calling it again refreshes the cache.
		/// </summary>
		public virtual bool Initialize(Form form)
		{
			this.form = form;
			cachedItems = GetItemsToCache();
			return true;
		}

		public abstract void Uninitialize();

		public abstract MBInstance CreateInstance();

		protected abstract MBItem[] GetItemsToCache();
	}
}
