using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.Jallalia.MediaBridge.Tests
{
	/// <summary>
	/// Shared fixtures: every call writes a fresh library file with cover images into a new temp
	/// directory.
	/// </summary>
	public static class TestLibrary
	{
		public static string Dir;

		public static void Write()
		{
			// A new directory per call keeps one test's files out of the next. Dir and the
			// environment variable are process-wide, so parallel tests are turned off for the
			// assembly.
			Dir = Path.Combine(Path.GetTempPath(), "mbtest" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Dir);
			string png = Image("cover.png", ImageFormat.Png), bmp = Image("cover.bmp", ImageFormat.Bmp), jpg = Image("cover.jpg", ImageFormat.Jpeg);
			string file = Path.Combine(Dir, "library.txt");
			// Tab-separated fields, as the tests read them: path, title, artist, album, genre,
			// length in seconds, track number, year, a flag, cover path and comma-separated
			// playlist names. Empty fields are kept.
			File.WriteAllLines(file, new string[] {
				Dir + "\\01 Morning.mp3\tMorning\tAnna Vale\tBlue Lake\tFolk\t245\t1\t2004\t0\t" + png + "\tFavourites,Road Trip",
				Dir + "\\02 Evening.mp3\tEvening\tAnna Vale\tBlue Lake\tFolk\t198\t2\t2004\t0\t" + png + "\tFavourites",
				"/music/Night/01 Neon.wma\tNeon\tCobalt/Five\tNight Drive\tElectronic\t6001\t1\t2009\t0\t" + jpg + "\tRoad Trip",
				"/music/Mix/01 Sunrise.mp3\tSunrise\tMira Sol\tSummer Mix\tPop\t212\t1\t2011\t1\t" + bmp + "\t",
				"/music/Mix/02 Waves.mp3\tWaves\tThe Tides\tSummer Mix\tPop\t187\t2\t2011\t1\t\t",
				"/music/Loose.mp3\tLoose\tNobody\t\t\t60\t0\t0\t0\t\t" });
			// Each Write replaces this process-wide value with the newest library file.
			Environment.SetEnvironmentVariable("MEDIABRIDGE_LIBRARY", file);
		}

		static string Image(string name, ImageFormat format)
		{
			string path = Path.Combine(Dir, name);
			// A blank 8x8 bitmap is enough to give a real file in each format.
			using (Bitmap bitmap = new Bitmap(8, 8))
				bitmap.Save(path, format);
			return path;
		}

		public static string Names(com.Jallalia.MediaBridge.Plugin.MBItem[] items)
		{
			// Names are joined in order, so one string compare also checks the ordering.
			return string.Join(",", items.Select(i => i.Name));
		}

		public static Form Form()
		{
			Form form = new Form();
			// Reading Handle creates the window handle without showing the form.
			IntPtr handle = form.Handle;
			return form;
		}
	}
}
