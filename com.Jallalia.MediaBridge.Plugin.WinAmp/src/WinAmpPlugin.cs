using System;
using ActiveWinamp;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Threading;

namespace com.Jallalia.MediaBridge.Plugin.WinAmp
{
    public class Plugin : CachingPlugin
    {
        private ActiveWinamp.Application winamp;
        private Playlist cur_playlist;
        private int stored_volume;
        private int rating;
        private MBItem cur_item;
        private ActiveWinamp.MediaItem media;
        private IntPtr hwndToClose;
        public Plugin()
        {
        }
        public MBItem CurrentItem
        {
            get
            {
                cur_playlist = winamp.Playlist;
                int pos = cur_playlist.Position;
                // Position is 1-based, so a value equal to Count is still a valid track. Beyond
                // Count, the cached item, media and rating are all cleared.
                if (pos <= cur_playlist.Count)
                {
                    media = (ActiveWinamp.MediaItem)cur_playlist[pos];
                    // DbIndex serves as the item's UniqueKey, so the same track keeps the cached
                    // wrapper and the rating read when it became current.
                    if (cur_item != null && Convert.ToString(media.DbIndex).Equals(cur_item.UniqueKey))
                        return cur_item;
                    else
                    {
                        cur_item = new MediaItem(this, media);
                        // Rating is captured only when the current track changes; later reads
                        // return this cached value.
                        rating = media.Rating;
                        return cur_item;
                    }
                }
                else
                {
                    if (cur_item != null)
                        cur_item = null;
                    media = null;
                    rating = 0;
                    return null;
                }
            }
        }
        public int Rating
        {
            get
            {
                return rating;
            }
            set
            {
                rating = value;
                // Writes to the media of the last track returned by CurrentItem, so CurrentItem
                // must have been read at least once before this setter runs, or media is null.
                media.Rating = (byte)value;
            }
        }
        public bool Mute
        {
            get
            {
                return winamp.Volume == 0;
            }
            set
            {
                if (value == true)
                {
                    // The volume is saved before muting so unmuting can restore it. Unmuting
                    // without an earlier mute restores stored_volume's default of 0.
                    stored_volume = winamp.Volume;
                    winamp.Volume = 0;
                }
                else
                    winamp.Volume = (byte)stored_volume;
            }
        }
        protected override MBItem[] GetItemsToCache()
        {
            // RunQueryArray("") returns the whole library as an array indexed from 1, so the loop
            // reads GetValue(i + 1) for i from 0 to Length - 1.
            Array items = (Array)winamp.MediaLibrary.RunQueryArray("");
            MBItem[] result = new MBItem[items.Length];
            for (int i = 0; i < items.Length; i++)
               result[i] = new MediaItem(this, (ActiveWinamp.MediaItem)items.GetValue(i + 1));
            return result;
        }
        public override bool Initialize(Form form)
        {
            media = null;
            cur_item = null;
            cur_playlist = null;
            IntPtr hwnd = NativeWindows.FindWindow("Winamp v1.x", null);
            winamp = new ApplicationClass();
            // Waits in 250 ms steps, with no timeout, until a Winamp main window exists. Only a
            // window that appeared after the COM object was created is recorded for closing and,
            // optionally, minimized with show command 7.
            if (hwnd == IntPtr.Zero)
            {
                while (hwnd == IntPtr.Zero)
                {
                    System.Threading.Thread.Sleep(250);
                    hwnd = NativeWindows.FindWindow("Winamp v1.x", null);
                }
                hwndToClose = hwnd;
                if (ShouldHidePlayer)
                    NativeWindows.ShowWindowAsync(hwnd, 7);
            }
            return base.Initialize(form);
        }
        public override void Uninitialize()
        {
            // Message 16 is WM_CLOSE; it is posted only to a player window that this plugin waited
            // for during Initialize.
            if (hwndToClose != IntPtr.Zero)
                NativeWindows.PostMessage(hwndToClose, 16, UIntPtr.Zero, IntPtr.Zero);
            winamp = null;

        }
       
        public override MBInstance CreateInstance()
        {
            return new PluginInstance(this, winamp);
        }
        public override string Name
        {
            get
            {
                return "WinAmp";
            }
        }
    }

    class MediaItem : MBItem
    {
        private ActiveWinamp.MediaItem media;
        private Plugin plugin;
        public MediaItem(Plugin plugin, ActiveWinamp.MediaItem media)
        {
            this.plugin = plugin;
            this.media = media;
        }
        #region MBItem Members

        public MBItemType Type
        {
            get
            {
                return MBItemType.MEDIA;
            }
        }

        public bool IsFile
        {
            get
            {
                return true;
            }
        }
        public String this[String param]
        {
            get
            {
                switch (param)
                {
                    case "TrackLength":
                        long dur = Duration;
                        // Formats whole seconds as minutes:seconds; 125 becomes "02:05". Lengths
                        // of 100 minutes or more print three digits for minutes.
                        return String.Format("{0:00}:{1:00}", dur / 60, dur % 60);
                    case "Album":
                        return Album;
                    case "Album Artist (auto)":
                    case "Artist":
                        return Artist;
                    case "Track":
                        return Name;
                    case "Genre":
                        return media.Genre;
                    case "Filename":
                        return Filename;
                    case "Track #":
                        return Convert.ToString(media.Track);
                    default:
                        return "";
                }
            }
        }
        public string UniqueKey
        {
            get
            {
                return Convert.ToString(media.DbIndex);
            }
        }
        public int Rating
        {
            get
            {
                return media.Rating;
            }
            set
            {
                media.Rating = (byte)value;
            }
        }
        public string Artist
        {
            get
            {
                return media.Artist;
            }
        }
        public string Album
        {
            get
            {
                return media.Album;
            }
        }
        public long Duration
        {
            get
            {
                return media.Length;
            }
        }
        public String Name
        {
            get
            {
                return media.Title;
            }
        }
        public String Filename
        {
            get
            {
                return media.Filename;
            }
        }
        public string GetAlbumCover(ImageSize size)
        {
            return this.AlbumCover;
        }
        public string AlbumCover
        {
            get
            {
                string filename = media.Filename;
                String path;
                // Cover art is only a Folder.jpg in the track's own directory. A path with no
                // backslash, or a folder without that file, gives null.
                int index = filename.LastIndexOf('\\');
                if (index >= 0)
                {
                    path = filename.Substring(0, index) + "\\Folder.jpg";
                    if (File.Exists(path))
                    {
                        return path;
                    }
                }
                return null;
            }
        }
        #endregion

    }
    #region Playlist
    public class PluginPlaylist : MBPlaylist
    {
        private PluginInstance instance;
        private ActiveWinamp.MediaItem[] mediaItems;
        public PluginPlaylist(PluginInstance instance, ActiveWinamp.MediaItem[] mediaItems)
        {
            this.instance = instance;
            this.mediaItems = mediaItems;
        }
        #region MBPlaylist Members

        public MBItem[] Items
        {
            get
            {
                MBItem[] items = new MediaItem[mediaItems.Length];
                for (int i = 0; i < items.Length; i++)
                    items[i] = new MediaItem(instance.Plugin, mediaItems[i]);
                return items;
            }
        }

        public MBItem this[int index]
        {
            get
            {
                return new MediaItem(instance.Plugin, mediaItems[index]);
            }
        }
        #endregion

        public bool Play(PlayMode mode)
        {
            return Play(mode, -1);
        }

        public bool Play(PlayMode mode, int number)
        {
            // A new playlist stops playback and clears the queue first, then starts playing once
            // the items are enqueued.
            if (mode == PlayMode.NewPlaylist)
            {
                instance.WinAmp.StopPlayback();
                instance.WinAmpPlaylist.Clear();
            }
            if ((mode == PlayMode.NewPlaylist) || (mode == PlayMode.Append))
            {
                // A number of -1 means every track; any other value picks one track by 0-based
                // index into mediaItems.
                if (number == -1)
                {
                    foreach (ActiveWinamp.MediaItem track in mediaItems)
                        track.Enqueue();
                }
                else
                    mediaItems[number].Enqueue();
            }
            else
            {
                // Prepend inserts at index 0, and Next inserts after the current track. loc is
                // advanced so that a whole list keeps its own order.
                int loc = 0;
                if (mode == PlayMode.Next)
                    loc = instance.PlaylistPosition + 1;
                if (number == -1)
                {
                    foreach (ActiveWinamp.MediaItem track in mediaItems)
                        track.Insert(loc++);
                }
                else
                    mediaItems[number].Insert(loc);
            }
            if (mode == PlayMode.NewPlaylist)
                instance.WinAmp.Play();
            return true;
        }
    }

    #endregion
    public class PluginInstance : CachingPluginInstance
    {
        private ActiveWinamp.Application winamp;
        private Playlist cur_playlist;
        private MediaLibrary library;
        private Plugin plugin;
        public Plugin Plugin
        {
            get
            {
                return plugin;
            }
        }
        public ActiveWinamp.Application WinAmp
        {
            get
            {
                return winamp;
            }
        }

        public override bool Mute
        {
            get
            {
                return plugin.Mute;
            }
            set
            {
                plugin.Mute = value;
            }
        }
        public Playlist WinAmpPlaylist
        {
            get
            {
                return cur_playlist;
            }
        }
        #region Queries
        public override string[] GetPlaylists()
        {
            return new string[0];
        }

        public override MBPlaylist GetPlaylist(String name)
        {
            return null;
        }
        public ActiveWinamp.MediaItem[] ConvertArray(Array array)
        {
            ActiveWinamp.MediaItem[] items = new ActiveWinamp.MediaItem[array.Length];
            int i = 0;
            // Reads the 1-based query result from its last element back to its first, so the
            // returned array is in reverse query order; for a result of 3 items, GetValue(3),
            // GetValue(2) and GetValue(1) land at positions 0, 1 and 2.
            for (int j = array.Length; j > 0; j--)
                items[i++] = (ActiveWinamp.MediaItem)array.GetValue(j);
            return items;
        }
        public override MBPlaylist GetTracksForAlbum(string album)
        {
            return new PluginPlaylist(this, ConvertArray((Array)library.RunQueryArray("Album = \"" + album + "\"")));
        }

        public override MBPlaylist GetTracksForArtistAlbum(string artist, string album)
        {

            String query = "";
            if (artist != null && artist.Length > 0)
                query = "Artist = \"" + artist + "\"";
            if (album != null && album.Length > 0)
            {
                if (query.Length > 0)
                    query += " and ";
                query += "Album = \"" + album + "\"";
            }
            // The query only narrows the library; the loop below keeps an item only when its
            // fields equal the arguments exactly. A null or empty argument is left out of the
            // query but then matches only items whose field is null or empty, because null fields
            // are compared as "".
            Array items = (Array)library.RunQueryArray(query);
            ArrayList result = new ArrayList();
            String trackArtist;
            String trackAlbum;
            foreach (ActiveWinamp.MediaItem item in items)
            {
                trackArtist = item.Artist;
                if (trackArtist == null)
                    trackArtist = "";
                trackAlbum = item.Album;
                if (trackAlbum == null)
                    trackAlbum = "";
                if (trackArtist.Equals(artist ?? "") && trackAlbum.Equals(album ?? ""))
                    result.Add(item);
            }
            ActiveWinamp.MediaItem[] results = new ActiveWinamp.MediaItem[result.Count];
            int j = 0;
            // Copies the matches in reverse, which keeps the same ordering as ConvertArray uses
            // for other track lists.
            for (int i = result.Count - 1; i >= 0; i--)
                results[j++] = (ActiveWinamp.MediaItem)result[i];
            return new PluginPlaylist(this, results);
        }

        public override MBPlaylist GetTracksForGenreAlbum(string genre, string album)
        {
            String query = "";
            if (genre != null && genre.Length > 0)
                query = "Genre = \"" + genre + "\"";
            if (album != null && album.Length > 0)
            {
                if (query.Length > 0)
                    query += " and ";
                query += "Album = \"" + album + "\"";
            }
            Array items = (Array)library.RunQueryArray(query);
            ArrayList result = new ArrayList();
            String itemGenre;
            String itemAlbum;
            foreach (ActiveWinamp.MediaItem item in items)
            {
                itemGenre = item.Genre;
                if (itemGenre == null)
                    itemGenre = "";
                itemAlbum = item.Album;
                if (itemAlbum == null)
                    itemAlbum = "";
                if (itemGenre.Equals(genre ?? "") && itemAlbum.Equals(album ?? ""))
                    result.Add(item);
            }
            ActiveWinamp.MediaItem[] results = new ActiveWinamp.MediaItem[result.Count];
            int j = 0;
            for (int i = result.Count - 1; i >= 0; i--)
                results[j++] = (ActiveWinamp.MediaItem)result[i];
            return new PluginPlaylist(this, results);
        }

        public override MBPlaylist GetTracksForGenreArtistAlbum(string genre, string artist, string album)
        {
            String query = "";
            if (genre != null && genre.Length > 0)
                query = "Genre = \"" + genre + "\"";
            if (artist != null && artist.Length > 0)
            {
                if (query.Length > 0)
                    query += " and ";
                query += "Artist = \"" + artist + "\"";
            }
            if (album != null && album.Length > 0)
            {
                if (query.Length > 0)
                    query += " and ";
                query += "Album = \"" + album + "\"";
            }
            Array items = (Array)library.RunQueryArray(query);
            ArrayList result = new ArrayList();
            String itemGenre;
            String itemAlbum;
            String itemArtist;
            foreach (ActiveWinamp.MediaItem item in items)
            {
                itemGenre = item.Genre;
                if (itemGenre == null)
                    itemGenre = "";
                itemAlbum = item.Album;
                if (itemAlbum == null)
                    itemAlbum = "";
                itemArtist = item.Artist;
                if (itemArtist == null)
                    itemArtist = "";
                if (itemGenre.Equals(genre ?? "") && itemArtist.Equals(artist ?? "") && itemAlbum.Equals(album ?? ""))
                    result.Add(item);
            }
            ActiveWinamp.MediaItem[] results = new ActiveWinamp.MediaItem[result.Count];
            int j = 0;
            for (int i = result.Count - 1; i >= 0; i--)
                results[j++] = (ActiveWinamp.MediaItem)result[i];
            return new PluginPlaylist(this, results);
        }
        #endregion

        public PluginInstance(Plugin plugin, ActiveWinamp.Application winamp)
        {
            this.plugin = plugin;
            this.winamp = winamp;
            cur_playlist = this.winamp.Playlist;
            library = winamp.MediaLibrary;
        }
        #region SearchLibrary

        public override MBItem[] SearchLibrary(string query)
        {
            // A query that starts with '?' is passed on as raw library query text without that
            // character. Any other text is searched in album, title, genre and artist. An empty
            // string throws, because query[0] is read before any length check.
            if (query[0] != '?')
                query = String.Format("album has \"{0}\" or title has \"{0}\" or genre has \"{0}\" or artist has \"{0}\"", query);
            else
                query = query.Substring(1);
            Array items = (Array)library.RunQueryArray(query);
            MBItem[] result = new MBItem[items.Length];
            for (int i = 0; i < items.Length; i++)
                result[i] = new MediaItem(plugin, (ActiveWinamp.MediaItem)items.GetValue(i + 1));
            return result;
        }
        #endregion
        #region PlaylistAndPlayback
        public override bool RemovePlaylistFile(int which)
        {
            // The player's position is 1-based while which is 0-based. If the playing track is
            // removed, playback stops and then resumes at the same position, which now holds the
            // following track.
            int loc = cur_playlist.Position;
            bool resume = false;
            if ((loc == (which + 1)) && PlayState)
            {
                resume = true;
                this.Stop();
            }
            cur_playlist.DeleteIndex(which + 1);
            if (resume)
            {
                cur_playlist.Position = loc;
                Play();
            }
            return true;
        }

        public override bool PlayFile(string path, PlayMode mode, int param)
        {
            // A path not found in the media library is loaded straight from the file.
            ActiveWinamp.MediaItem item = library.GetItem(path);
            if (item == null)
                item = winamp.LoadItem(ref path);
            // loc stays 0 for a new playlist and for Prepend, so the item goes to the front of
            // the queue.
            int loc = 0;
            if (mode == PlayMode.NewPlaylist)
            {
                winamp.StopPlayback();
                cur_playlist.Clear();
            }
            else if (mode == PlayMode.Append)
                loc = cur_playlist.Count;
            else if (mode == PlayMode.Prepend)
                loc = 0;
            else if (mode == PlayMode.Next)
                loc = cur_playlist.Position;
            item.Insert(loc);
            if (mode == PlayMode.NewPlaylist)
                winamp.Play();
            return true;
        }

        public override MBItem GetCurrentPlaylistItem(int number)
        {
            // number is 0-based and is shifted by one for the player's 1-based playlist; indexes
            // at or past Count return null.
            if (number < cur_playlist.Count)
                return new MediaItem(plugin, (ActiveWinamp.MediaItem)cur_playlist[number + 1]);
            return null;
        }
        #endregion
        public override int PlaylistPosition
        {
            get
            {
                // Converts between the player's 1-based position and the host's 0-based position.
                // Setting the position also starts playback.
                return cur_playlist.Position - 1;
            }
            set
            {
                cur_playlist.Position = value + 1;
                winamp.Play();
            }
        }

        public override int CurrentPlaylistLength
        {

            get
            {
                // A failing Count call is reported as an empty playlist.
                try
                {
                    return cur_playlist.Count;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public override MBItem[] CurrentPlaylist
        {
            get
            {
                MBItem[] items = new MediaItem[cur_playlist.Count];
                for (int i = 0; i < cur_playlist.Count; i++)
                    items[i] = new MediaItem(plugin, (ActiveWinamp.MediaItem)cur_playlist[i + 1]);
                return items;
            }
        }

        public override MBItem CurrentItem
        {
            get
            {
                return this.Plugin.CurrentItem;
            }
        }

        public override long TrackPosition
        {
            get
            {
                MBItem current = this.Plugin.CurrentItem;
                if (current == null)
                    return 0;
                // The player position is in milliseconds and the host works in seconds. Both
                // directions do nothing while there is no current item, and reading then gives 0.
                return winamp.Position / 1000;
            }
            set
            {
                MBItem current = this.Plugin.CurrentItem;
                if (current != null)
                    winamp.Position = (int)(value * 1000);
            }
        }

        public override void Pause()
        {
            winamp.Pause();
        }

        public override bool PlayState
        {
            get
            {
                // A play state of 1 means playing. The setter pauses only while playing and starts
                // play only when not playing, so repeating the current state has no effect.
                return winamp.PlayState == 1;
            }
            set
            {
                if (winamp.PlayState == 1 && value == false)
                    winamp.Pause();
                else if (winamp.PlayState != 1)
                    if (value == true)
                        winamp.Play();
            }
        }

        public override void PreviousTrack()
        {
            winamp.Previous();

        }

        public override void Play()
        {
            winamp.Play();
        }

        public override void NextTrack()
        {
            winamp.Skip();
        }

        public override bool ContinuousState
        {
            get
            {
                return winamp.Repeat;
            }
            set
            {

                winamp.Repeat = value;
            }
        }

        public override void Stop()
        {
            winamp.StopPlayback();
        }

        public override bool ShuffleState
        {
            get
            {
                return winamp.Shuffle;
            }
            set
            {
                winamp.Shuffle = value;
            }
        }

        public override int Volume
        {
            get
            {
                // Maps the player's 0–255 volume to 0–100 and back using integer division; 50
                // becomes 127, which reads back as 49. Inputs above 100 overflow the byte cast.
                return winamp.Volume * 100 / 255;
            }
            set
            {
                winamp.Volume = (byte)(value * 255 / 100);
            }
        }

        public override int Balance
        {
            get
            {
                // Panning uses ±127 and the host uses ±100, so 50 becomes 63, which reads back as
                // 49.
                return winamp.Panning * 100 / 127;
            }
            set
            {
                winamp.Panning = (value * 127) / 100;
            }
        }
    }
}
