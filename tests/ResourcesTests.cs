using System.Drawing;
using Xunit;

namespace com.Jallalia.MediaBridge.Tests
{
	public class ResourcesTests
	{
		[Fact]
		public void EveryImageAndIconDecodesFromTheEmbeddedResources()
		{
			MediaBridgeResources resources = new DefaultResources();
			foreach (Image image in new Image[] { resources.ExitButtonImage, resources.SettingsButtonImage, resources.ControlButtonImage, resources.HeaderBitmap, resources.HelpButtonImage })
				Assert.True(image.Width > 0);
			foreach (Icon icon in new Icon[] { resources.NoClientsIcon, resources.WorkingIcon, resources.ClientsIcon, resources.ApplicationIcon })
				Assert.True(icon.ToBitmap().Width > 0);
		}
	}
}
