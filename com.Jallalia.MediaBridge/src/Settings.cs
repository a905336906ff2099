using System;
using Microsoft.Win32;

namespace com.Jallalia.MediaBridge
{
	/// <summary>
	/// The program's settings, kept under HKEY_CURRENT_USER\ + RegistrationRoot.
	/// </summary>
	public class Settings
	{
		public const int DefaultPort = 8001;

		/// <summary>
		/// The name of the player plugin to use; empty for the first one found.
		/// </summary>
		public string Plugin = "";
		public int Port = DefaultPort;
		public string Address = "0.0.0.0";
		public bool HidePlayer;

		public static Settings Load(MediaBridgeResources resources)
		{
			Settings settings = new Settings();
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(resources.RegistrationRoot))
			{
				settings.Plugin = Convert.ToString(key.GetValue("Plugin", ""));
				settings.Port = Convert.ToInt32(key.GetValue("Port", DefaultPort));
				settings.Address = Convert.ToString(key.GetValue("Address", "0.0.0.0"));
				settings.HidePlayer = Convert.ToInt32(key.GetValue("HidePlayer", 0)) != 0;
			}
			return settings;
		}

		public void Save(MediaBridgeResources resources)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(resources.RegistrationRoot))
			{
				key.SetValue("Plugin", Plugin);
				key.SetValue("Port", Port);
				key.SetValue("Address", Address);
				key.SetValue("HidePlayer", HidePlayer ? 1 : 0);
			}
		}
	}
}
