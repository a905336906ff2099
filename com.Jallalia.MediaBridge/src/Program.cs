using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using com.Jallalia.MediaBridge.Plugin;

namespace com.Jallalia.MediaBridge
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			MainForm form = new MainForm(new DefaultResources(), LoadPlugins(Application.StartupPath));
			form.Start();
			Application.Run(form);
		}

		/// <summary>
		/// One object of every CachingPlugin subclass in the dlls of dir, by file name order.
		/// </summary>
		public static CachingPlugin[] LoadPlugins(string dir)
		{
			ArrayList plugins = new ArrayList();
			string[] files = Directory.GetFiles(dir, "*.dll");
			// Sorting makes the plugin order independent of the order the file system returns.
			Array.Sort(files);
			foreach (string file in files)
			{
				Type[] types;
				try
				{
					types = Assembly.LoadFrom(file).GetTypes();
				}
				catch (Exception)
				{
					// A dll that is not an assembly, or whose types fail to load, is skipped
					// whole.
					continue;
				}
				foreach (Type type in types)
					if (type.IsSubclassOf(typeof(CachingPlugin)) && !type.IsAbstract)
						plugins.Add(Activator.CreateInstance(type));
			}
			return (CachingPlugin[])plugins.ToArray(typeof(CachingPlugin));
		}
	}
}
