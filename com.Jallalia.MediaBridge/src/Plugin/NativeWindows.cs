using System;
using System.Runtime.InteropServices;

namespace com.Jallalia.MediaBridge.Plugin
{
	/// <summary>
	/// The Win32 window calls the plugins use to find, show and close player windows.
	/// </summary>
	public static class NativeWindows
	{
		[DllImport("user32.dll")]
		public static extern IntPtr FindWindow(string className, string windowName);

		[DllImport("user32.dll")]
		public static extern bool PostMessage(IntPtr hWnd, uint msg, UIntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

		[DllImport("user32.dll")]
		public static extern void keybd_event(byte vk, byte scan, uint flags, UIntPtr extraInfo);
	}
}
