/*
 * Holds a key code and its Shift, Ctrl, Alt and Win modifier flags, which the constructor sets
 * once and the read-only properties return unchanged.
 */
namespace com.Jallalia.MediaBridge.Plugin.WXPMCE
{
	/// <summary>
	/// Summary description for MCEKey.
	/// </summary>
	public class MCEKey
	{
		ushort key;
		bool   ctrl;
		bool   shift;
		bool   alt;
		bool   win;

		public ushort Key { get {return key;}}
		public bool   Win { get {return win;}}
		public bool   Alt { get {return alt;}}
		public bool   Shift{ get {return shift;}}
		public bool   Ctrl{ get {return ctrl;}}

		/// <summary>
		/// The arguments come as shift, ctrl, alt, win, not in field order.
		/// </summary>
		public MCEKey(ushort key, bool shift, bool ctrl, bool alt, bool win)
		{
			this.key=key;
			this.shift=shift;
			this.ctrl=ctrl;
			this.alt=alt;
			this.win=win;
		}
	}
}
