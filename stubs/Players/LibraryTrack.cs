using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace MediaBridge.Stubs
{
	/// <summary>
	/// Stand-in data: one track of the tab-separated list named by MEDIABRIDGE_LIBRARY (Location,
	/// Name, Artist, Album, Genre, Duration in seconds, Track number, Year, Compilation 0/1,
	/// Artwork image path, playlist names separated by commas). Every player stand-in reads it.
	/// </summary>
	public class LibraryTrack
	{
		public int Id;
		public string Location, Name, Artist, Album, Genre, Artwork;
		public int Duration, TrackNumber, Year, Rating;
		public bool Compilation;
		public string[] Playlists;

		public static List<LibraryTrack> Load()
		{
			List<LibraryTrack> tracks = new List<LibraryTrack>();
			string file = Environment.GetEnvironmentVariable("MEDIABRIDGE_LIBRARY");
			if (file == null || !File.Exists(file))
				return tracks;
			foreach (string line in File.ReadAllLines(file))
			{
				if (line.Trim().Length == 0)
					continue;
				string[] f = (line + "\t\t\t\t\t\t\t\t\t\t").Split('\t');
				LibraryTrack t = new LibraryTrack();
				t.Id = tracks.Count + 1;
				t.Location = f[0];
				t.Name = f[1];
				t.Artist = f[2];
				t.Album = f[3];
				t.Genre = f[4];
				int.TryParse(f[5], out t.Duration);
				int.TryParse(f[6], out t.TrackNumber);
				int.TryParse(f[7], out t.Year);
				t.Compilation = f[8] == "1";
				t.Artwork = f[9];
				t.Playlists = f[10].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				tracks.Add(t);
			}
			return tracks;
		}
	}

	/// <summary>
	/// The window table of the user32 stand-in, for the player stand-ins and tests.
	/// </summary>
	public static class Windows
	{
		[DllImport("user32.dll")]
		public static extern IntPtr OpenWindow(string className, string title);

		[DllImport("user32.dll")]
		public static extern IntPtr FindWindow(string className, string title);

		[DllImport("user32.dll")]
		public static extern bool PostMessage(IntPtr hwnd, uint msg, UIntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern int GetShowState(IntPtr hwnd);

		[DllImport("user32.dll")]
		public static extern int GetKeys(int[] keys, int max);
	}
}
