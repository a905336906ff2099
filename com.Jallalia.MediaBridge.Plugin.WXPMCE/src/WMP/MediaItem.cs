using System;
using System.IO;
using WMPLib;

namespace com.Jallalia.MediaBridge.Plugin.WMP
{
	/// <summary>
	/// One Windows Media Player item; every value reads through to the player's item.
	/// </summary>
	public class MediaItem : MBItem
	{
		/// <summary>
		/// The UserRating Windows Media Player stores for 0 to 5 stars.
		/// </summary>
		static int[] ratings = { 0, 1, 25, 50, 75, 99 };

		IWMPMedia media;

		public MediaItem(IWMPMedia media)
		{
			this.media = media;
		}

		public IWMPMedia Media
		{
			get { return media; }
		}

		public MBItemType Type
		{
			get { return MBItemType.MEDIA; }
		}

		public bool IsFile
		{
			get { return !media.sourceURL.StartsWith("http://"); }
		}

		public string Filename
		{
			get { return media.sourceURL; }
		}

		public string this[string param]
		{
			get
			{
				switch (param)
				{
					case "TrackLength":
						long l = Duration;
						return string.Format("{0:00}:{1:00}", l / 60, l % 60);
					case "Album":
						return Album;
					case "Album Artist (auto)":
					case "Artist":
						return Artist;
					case "Track":
						return Name;
					case "Filename":
						return Filename;
					case "Genre":
						return media.getItemInfo("WM/Genre");
					case "Track #":
						return media.getItemInfo("WM/TrackNumber");
					case "Year":
						return media.getItemInfo("WM/Year");
				}
				return "";
			}
		}

		public string UniqueKey
		{
			get { return media.sourceURL; }
		}

		/// <summary>
		/// Stars: the highest whose UserRating the stored one reaches.
		/// </summary>
		public int Rating
		{
			get
			{
				int stored = Convert.ToInt32(media.getItemInfo("UserRating"));
				int stars = 0;
				while (stars < 5 && stored >= ratings[stars + 1])
					stars++;
				return stars;
			}
			set { media.setItemInfo("UserRating", Convert.ToString(ratings[value])); }
		}

		public string Artist
		{
			get { return media.getItemInfo("Author"); }
		}

		public string Album
		{
			get { return media.getItemInfo("WM/AlbumTitle"); }
		}

		public long Duration
		{
			get { return (long)media.duration; }
		}

		public string Name
		{
			get { return media.name; }
		}

		/// <summary>
		/// The art Windows Media Player keeps in the album's folder: AlbumArtSmall.jpg for small,
		/// Folder.jpg otherwise; null when it is not there.
		/// </summary>
		public string GetAlbumCover(ImageSize size)
		{
			string dir = Path.GetDirectoryName(Filename);
			if (dir == null)
				return null;
			string file = Path.Combine(dir, size == ImageSize.Small ? "AlbumArtSmall.jpg" : "Folder.jpg");
			return File.Exists(file) ? file : null;
		}

		public string AlbumCover
		{
			get { return GetAlbumCover(ImageSize.Large); }
		}
	}
}
