using System;
using System.Collections.Generic;

// Stand-in for Media Center's add-in API (Microsoft.MediaCenter.AddIn): the module and entry
// point interfaces an add-in implements, and a host that keeps what it is told (page, playing
// list, volume, mute, transport) and prints each request.
namespace Microsoft.MediaCenter.AddIn
{
	public interface IAddInModule
	{
		void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo);
		void Uninitialize();
	}

	public interface IAddInEntryPoint
	{
		void Launch(AddInHost host);
	}

	public static class PageId
	{
		public static readonly Guid Start = new Guid("a1b2c3d4-0000-4000-8000-000000000001");
		public static readonly Guid MyMusic = new Guid("a1b2c3d4-0000-4000-8000-000000000002");
		public static readonly Guid Visualizations = new Guid("a1b2c3d4-0000-4000-8000-000000000003");
	}

	public enum MediaType { Audio, Video, Picture }

	public enum PlayState { Stopped, Paused, Playing }

	public class AddInHost
	{
		public MediaCenterEnvironment MediaCenterEnvironment = new MediaCenterEnvironment();
	}

	public class MediaCenterEnvironment
	{
		public AudioMixer AudioMixer = new AudioMixer();
		public MediaTransport Transport = new MediaTransport();
		public Guid Page = PageId.Start;
		public List<string> Playing = new List<string>();
		public string LastRequest;

		void Print(string request)
		{
			LastRequest = request;
			Console.WriteLine("MediaCenter: " + request);
		}

		/// <summary>
		/// Plays media, or adds it to what is playing.
		/// </summary>
		public bool PlayMedia(MediaType type, object media, bool addToQueue)
		{
			Print("PlayMedia " + type + " " + media + (addToQueue ? " (queued)" : ""));
			if (!addToQueue)
				Playing.Clear();
			Playing.Add(Convert.ToString(media));
			Transport.PlayState = PlayState.Playing;
			return true;
		}

		public bool NavigateToPage(Guid page, object parameters)
		{
			Print("NavigateToPage " + page + " " + parameters);
			Page = page;
			return true;
		}

		/// <summary>
		/// Shows a dialog; answers 1, its first button.
		/// </summary>
		public int Dialog(string text, string caption, int buttons, int timeout, bool modal)
		{
			Print("Dialog \"" + caption + "\": " + text);
			return 1;
		}
	}

	public class AudioMixer
	{
		public int Volume = 50;
		public bool Mute;
	}

	public class MediaTransport
	{
		public PlayState PlayState;
		public TimeSpan Position;
	}
}
