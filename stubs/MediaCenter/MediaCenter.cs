using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.MediaCenter.AddIn;

namespace MediaBridge.Stubs
{
	/// <summary>
	/// Stand-in for Media Center: "MediaCenter assembly type" loads the add-in, initialises and
	/// launches it as Media Center does, and prints each request the add-in gives it, until the
	/// add-in's Launch returns.
	/// </summary>
	static class MediaCenter
	{
		static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: MediaCenter assembly type");
				return 2;
			}
			object addIn = Assembly.LoadFrom(args[0]).CreateInstance(args[1]);
			((IAddInModule)addIn).Initialize(new Dictionary<string, object>(), new Dictionary<string, object>());
			Console.WriteLine("MediaCenter: launched " + args[1]);
			((IAddInEntryPoint)addIn).Launch(new AddInHost());
			return 0;
		}
	}
}
