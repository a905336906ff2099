using System.Drawing;

namespace com.Jallalia.MediaBridge
{
	/// <summary>
	/// What the program reads of its branding: names, registry root, art.
	/// </summary>
	public interface MediaBridgeResources
	{
		string HelpURL { get; }
		string RegistrationRoot { get; }
		string ApplicationName { get; }
		string ServerType { get; }
		Image ExitButtonImage { get; }
		Image SettingsButtonImage { get; }
		Image ControlButtonImage { get; }
		Image HeaderBitmap { get; }
		Image HelpButtonImage { get; }
		Icon NoClientsIcon { get; }
		Icon WorkingIcon { get; }
		Icon ClientsIcon { get; }
		Icon ApplicationIcon { get; }
	}
}
