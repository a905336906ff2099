/*
 * Supplies the MediaBridge names, help file path, registry root, and images and icons embedded in
 * the assembly that contains this class. Each image or icon property builds a new object from a
 * new manifest stream on every read.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

namespace com.Jallalia.MediaBridge
{
	public class DefaultResources : MediaBridgeResources
	{
		/// <summary>
		/// Captured once in the constructor and used for every embedded-resource lookup below.
		/// </summary>
		private Assembly myAssembly;

		public DefaultResources()
		{
			myAssembly = Assembly.GetExecutingAssembly();
		}

		/// <summary>
		/// Points at the help file in the executable's startup folder.
		/// </summary>
		public string HelpURL => Application.StartupPath + @"\nruser.chm";

		public string RegistrationRoot => "SOFTWARE\\Jallalia\\NetRemoteServer";

		public string ApplicationName => "MediaBridge";

		/// <summary>
		/// The resource name must exactly match the embedded manifest resource name.
		/// </summary>
		public Image ExitButtonImage =>
		Image.FromStream(myAssembly.GetManifestResourceStream("Resources.exit.png"));

		public Icon NoClientsIcon =>
		new Icon(myAssembly.GetManifestResourceStream("Resources.noclients.ico"));

		public string ServerType => "MediaBridge";

		public Image SettingsButtonImage =>
		Image.FromStream(myAssembly.GetManifestResourceStream("Resources.settings.png"));

		public Image ControlButtonImage =>
		Image.FromStream(myAssembly.GetManifestResourceStream("Resources.control.png"));

		public Image HeaderBitmap => Image.FromStream(myAssembly.GetManifestResourceStream("Resources.head.png"));

		public Image HelpButtonImage =>
		Image.FromStream(myAssembly.GetManifestResourceStream("Resources.help.png"));

		public Icon WorkingIcon => new Icon(myAssembly.GetManifestResourceStream("Resources.working.ico"));

		public Icon ClientsIcon => new Icon(myAssembly.GetManifestResourceStream("Resources.clients.ico"));

		public Icon ApplicationIcon => new Icon(myAssembly.GetManifestResourceStream("Resources.app.ico"));
	}
}
