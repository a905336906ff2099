using System;

namespace com.Jallalia.MediaBridge.Plugin.WXPMCE
{
	/// <summary>
	/// Summary description for AbstractHandler.
	/// </summary>
	public abstract class AbstractHandler: MarshalByRefObject
	{
		/// <summary>
		/// type uses the same codes as callers: 1 audio, 2 video, 9 picture. Returns how many of
		/// the files Media Center took, so 0 is a failure.
		/// </summary>
		public abstract int PlayMediaList(int type, string[] files, bool add);
		public abstract int Volume {get; set;}
		public abstract bool GoPage(Guid guidPageId, object pageParameters);
		public abstract int Dialog(string text, string caption, int dialogType, int timeout, bool isModal);
		public abstract bool Mute {get; set;}
		public abstract bool Playing {get; set;}
		/// <summary>
		/// Seconds into what Media Center plays.
		/// </summary>
		public abstract int TrackTime {get; set;}
	}
}
