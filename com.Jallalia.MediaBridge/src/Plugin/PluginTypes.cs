using System;

namespace com.Jallalia.MediaBridge.Plugin
{
	public enum MBItemType
	{
		MEDIA
	}

	public enum ImageSize
	{
		Small,
		Large
	}

	/// <summary>
	/// NewPlaylist replaces the player's list; the others add to it at the end, at the front, or
	/// after the playing item.
	/// </summary>
	public enum PlayMode
	{
		NewPlaylist,
		Append,
		Prepend,
		Next
	}

	public enum PlaylistAddPosition
	{
		End
	}

	public interface MBItem
	{
		MBItemType Type { get; }
		bool IsFile { get; }
		string Filename { get; }
		/// <summary>
		/// A column by name: "TrackLength", "Album", "Artist", "Genre"...; "" when unknown.
		/// </summary>
		string this[string param] { get; }
		string UniqueKey { get; }
		int Rating { get; set; }
		string Artist { get; }
		string Album { get; }
		long Duration { get; }
		string Name { get; }
		string GetAlbumCover(ImageSize size);
		string AlbumCover { get; }
	}

	public interface MBPlaylist
	{
		MBItem[] Items { get; }
		MBItem this[int index] { get; }
		bool Play(PlayMode mode);
		/// <summary>
		/// number is the item to play, or -1 for all of them.
		/// </summary>
		bool Play(PlayMode mode, int number);
	}

	public interface MBUserPlaylist
	{
		string Name { get; set; }
		void Add(MBItem[] items, PlaylistAddPosition position);
		void Remove(MBItem[] items);
	}

	public class CustomCommand
	{
		string commandName;
		string[] parameters;

		public CustomCommand(string commandName, string[] parameters)
		{
			this.commandName = commandName;
			this.parameters = parameters;
		}

		public string CommandName
		{
			get { return commandName; }
		}

		public string[] Parameters
		{
			get { return parameters; }
		}
	}

	public class CustomVariable
	{
		string name;
		string value;

		public CustomVariable(string name, string value)
		{
			this.name = name;
			this.value = value;
		}

		public string Name
		{
			get { return name; }
		}

		public string Value
		{
			get { return value; }
		}
	}

	/// <summary>
	/// An instance that takes the commands and variables the core does not know.
	/// </summary>
	public interface CustomHandler
	{
		void CallCustomCommand(CustomCommand command);
		/// <summary>
		/// The custom variables that changed since the last call.
		/// </summary>
		CustomVariable[] CustomIdle();
	}

	public interface FunctionPlayFileList
	{
		void PlayFiles(string[] path);
	}
}
