/*
 * Wraps one iTunes COM track as a host media item and reads its tags, rating, location and artwork
 * from the track each time they are asked for. The string indexer maps host column names onto
 * these properties. UniqueKey is the track's database ID, which other classes use to match tracks.
 * AlbumCover keeps one JPEG per album in the plugin's image cache folder and writes it from the
 * track's artwork the first time it is requested.
 */
using System;
using com.Jallalia.MediaBridge.Plugin;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

using MediaBridge = com.Jallalia.MediaBridge.Plugin;
using iTunesLib;


namespace com.Jallalia.MediaBridge.Plugin.iTunes
{
	public class ITMediaItem : MBItem
	{
		IITTrack track;
		String key;

		public ITMediaItem(IITTrack track)
		{
			this.track = track;
		}

		public IITTrack ITunesTrack
		{
			get {	return track;}
		}

		public MBItemType Type
		{
			get {return MBItemType.MEDIA; }
		}
	
		public bool IsFile
		{
			get {return true; }
		}

		public string Filename
		{
			get 
			{
				try
				{
					// A track that is not a file or CD track fails this cast, and the catch turns
					// that into an empty string.
					return ((IITFileOrCDTrack)track).Location;
				}
				catch(Exception)
				{
					return "";
				}
			}
		}

		public string this[String param ]
		{
			get
			{
				switch (param)
				{
					case "TrackLength":
						long l = this.Duration;
						// Duration is split into minutes and seconds, so 245 gives "04:05";
						// minutes are not capped, so 6000 gives "100:00".
						return string.Format("{0:00}:{1:00}", l / 60, l % 60);
					case "Album":
						return Album;
					case "Album Artist (auto)":
						// Compilations report "(Various)", the same value GetTracksForArtistAlbum
						// takes to mean all compilation tracks.
						return (track.Compilation ? "(Various)" : Artist);
					case "Artist":
						return Artist;
					case "Track":
						return Name;
					case "Filename":
						return Filename;
					case "Genre":
						return ITunesTrack.Genre;
					case "Composer":
						return ITunesTrack.Composer;
					case "Track #":
						return Convert.ToString(ITunesTrack.TrackNumber);
					case "Comment":
						return ITunesTrack.Comment;
					case "Year":
						return Convert.ToString(ITunesTrack.Year);
				}

			
				return "";
			}
		}

		public string UniqueKey
		{
			get
			{
				// The ID is read once and kept, so later comparisons against UniqueKey see the
				// same string.
				if(key==null)
					key = Convert.ToString(track.TrackDatabaseID); 
				return key;
			}
		}

		public int Rating
		{
			get
			{
				try
				{
					// The stored rating is divided by 20, so 60 reads as 3, and any COM failure
					// reads as 0; the setter multiplies back, so 4 writes 80.
					return track.Rating/20; 
				}
				catch(Exception)
				{
					return 0;
				}
		
			}
			set
			{
				track.Rating=value*20; 
			}
		}
 
		public String Artist
		{
			get{ return track.Artist; }
		}

		public String Album
		{
			get{ return track.Album; }
		}

		public long Duration
		{
			get{ return track.Duration; }
		}


		public String Name
		{
			get{ return track.Name; }
		}

		public string GetAlbumCover(ImageSize size) {
			return AlbumCover;
		}

		public string AlbumCover
		{
			get
			{
				string album = Album;
				if (album == null || album.Length == 0) return null;
				// Characters illegal in Windows file names are replaced so the album and artist can
				// be used as a file name.
				album = Plugin.IllegalFileNameChars.Replace(album,"_");
				// Non-compilation covers are keyed by album and artist, so album "Hits: 1" by
				// "A/B" caches as "Hits_ 1 - A_B.jpg"; compilations share one file per album.
				if (!track.Compilation)
					album += " - " + Plugin.IllegalFileNameChars.Replace(Artist ?? "","_"); 
				String file = PluginInstance.ImageCacheDirectory + "\\" + album + ".jpg";

				// An existing cache file is returned without asking iTunes; otherwise the first
				// entry of the 1-based artwork collection is used.
				if (System.IO.File.Exists(file))
					return file;

				IITArtworkCollection artworkCollection = track.Artwork;
				int nArtworkCount = artworkCollection.Count;
				if (nArtworkCount > 0)
				{
					IITArtwork artwork = artworkCollection[1];
					ITArtworkFormat format = artwork.Format;
					String ext = null;

					switch (format)
					{
						case ITArtworkFormat.ITArtworkFormatBMP:
							ext = "bmp";
							break;
						case ITArtworkFormat.ITArtworkFormatPNG:
							ext = "png";
							break;
						case ITArtworkFormat.ITArtworkFormatJPEG:
							ext = "jpg";
							break;
					}

					if (ext != null) 
					{
						if (!ext.Equals("jpg"))
						{
							// BMP and PNG art is saved to a temporary file, decoded, and
							// re-encoded as JPEG at the cache path; the finally block releases the
							// image and stream before deleting the temp file.
							String tmp = System.IO.Path.GetTempPath() + "\\image."+ext;
							artwork.SaveArtworkToFile(tmp);

							System.IO.FileStream fs = new System.IO.FileStream(tmp,System.IO.FileMode.Open,System.IO.FileAccess.Read, System.IO.FileShare.Read);
							System.Drawing.Image im = null;
							try
							{
								im = System.Drawing.Image.FromStream(fs);
								im.Save(file,System.Drawing.Imaging.ImageFormat.Jpeg);
							}
							finally
							{
								if (im != null)
									im.Dispose();
								fs.Close();

								System.IO.File.Delete(tmp);
							}

							return file;
						}
						else 
						{
							artwork.SaveArtworkToFile(file);
							return file;
						}
					}
				}

				// No artwork, or a format other than BMP, PNG or JPEG, gives null.
				return null;
			}
		}
	}
	
}
