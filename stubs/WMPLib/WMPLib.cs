// Stand-in for Windows Media Player's library (a host program that can't be had here): a small
// media library read from the JSON file that the WEBMC_LIBRARY environment variable names. The file
// holds an array of items, each an object of attribute names and values, with "MediaType" (Audio,
// Playlist, ...) and, for a playlist, "Members": the TrackingIDs of its tracks in order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace WMPLib
{
    public interface WindowsMediaPlayer
    {
        IWMPMediaCollection2 mediaCollection { get; }
        IWMPPlaylistCollection playlistCollection { get; }
    }

    public interface IWMPMediaCollection2
    {
        IWMPQuery createQuery();
        int getMediaAtom(string bstrItemName);
        IWMPStringCollection getStringCollectionByQuery(string bstrAttribute, IWMPQuery pQuery, string bstrMediaType, string bstrSortAttribute, bool fSortAscending);
        IWMPPlaylist getPlaylistByQuery(IWMPQuery pQuery, string bstrMediaType, string bstrSortAttribute, bool fSortAscending);
    }

    public interface IWMPPlaylistCollection
    {
        IWMPPlaylistArray getByName(string bstrName);
    }

    public interface IWMPPlaylistArray
    {
        IWMPPlaylist Item(int lIndex);
    }

    public interface IWMPQuery
    {
        void addCondition(string bstrAttribute, string bstrOperator, string bstrValue);
        void beginNextGroup();
    }

    public interface IWMPStringCollection
    {
        int count { get; }
        string Item(int lIndex);
    }

    public interface IWMPPlaylist
    {
        int count { get; }
        [IndexerName("Items")]
        IWMPMedia this[int lIndex] { get; }
        IWMPMedia get_Item(int lIndex);
    }

    public interface IWMPMedia
    {
        string name { get; }
        string getItemInfoByAtom(int lAtom);
    }

    public class WindowsMediaPlayerClass : WindowsMediaPlayer
    {
        private readonly MediaLibrary m_library = new MediaLibrary(Environment.GetEnvironmentVariable("WEBMC_LIBRARY"));

        public IWMPMediaCollection2 mediaCollection
        {
            get { return m_library; }
        }

        public IWMPPlaylistCollection playlistCollection
        {
            get { return m_library; }
        }
    }

    internal class MediaLibrary : IWMPMediaCollection2, IWMPPlaylistCollection
    {
        // Atoms index attribute names, the same in every library of the process.
        private static readonly List<string> s_atoms = new List<string>();
        private readonly List<Media> m_items = new List<Media>();

        public MediaLibrary(string path)
        {
            // Without a library file the library is empty.
            foreach (JObject item in path == null ? new JArray() : JArray.Parse(File.ReadAllText(path)))
            {
                m_items.Add(new Media(item));
            }
        }

        internal static string AtomName(int atom)
        {
            lock (s_atoms)
            {
                return s_atoms[atom];
            }
        }

        public int getMediaAtom(string bstrItemName)
        {
            lock (s_atoms)
            {
                int atom = s_atoms.FindIndex(name => string.Equals(name, bstrItemName, StringComparison.OrdinalIgnoreCase));
                if (atom < 0)
                {
                    s_atoms.Add(bstrItemName);
                    atom = s_atoms.Count - 1;
                }
                return atom;
            }
        }

        public IWMPQuery createQuery()
        {
            return new Query();
        }

        public IWMPStringCollection getStringCollectionByQuery(string bstrAttribute, IWMPQuery pQuery, string bstrMediaType, string bstrSortAttribute, bool fSortAscending)
        {
            return new Strings(Find(pQuery, bstrMediaType, bstrSortAttribute, fSortAscending).Select(media => media[bstrAttribute]).Distinct());
        }

        public IWMPPlaylist getPlaylistByQuery(IWMPQuery pQuery, string bstrMediaType, string bstrSortAttribute, bool fSortAscending)
        {
            return new Playlist(Find(pQuery, bstrMediaType, bstrSortAttribute, fSortAscending));
        }

        public IWMPPlaylistArray getByName(string bstrName)
        {
            return new PlaylistArray(m_items
                .Where(item => item.IsOfType("Playlist") && string.Equals(item.name, bstrName, StringComparison.OrdinalIgnoreCase))
                .Select(playlist => (IWMPPlaylist)new Playlist(playlist.Members.Select(id => m_items.First(track => track["TrackingID"] == id)))));
        }

        private IEnumerable<Media> Find(IWMPQuery query, string mediaType, string sortAttribute, bool ascending)
        {
            IEnumerable<Media> found = m_items.Where(item => item.IsOfType(mediaType) && ((Query)query).Matches(item));
            IComparer<string> comparer = Comparer<string>.Create(CompareValues);
            return ascending ? found.OrderBy(item => item[sortAttribute], comparer) : found.OrderByDescending(item => item[sortAttribute], comparer);
        }

        // Numbers sort as numbers, the rest as text ignoring case.
        private static int CompareValues(string a, string b)
        {
            double x, y;
            if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
            {
                return x.CompareTo(y);
            }
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Conditions within a group must all hold; the groups are alternatives.
    /// </summary>
    internal class Query : IWMPQuery
    {
        private readonly List<List<Func<Media, bool>>> m_groups = new List<List<Func<Media, bool>>> { new List<Func<Media, bool>>() };

        public void addCondition(string bstrAttribute, string bstrOperator, string bstrValue)
        {
            switch (bstrOperator)
            {
                case "Equals":
                    m_groups.Last().Add(media => string.Equals(media[bstrAttribute], bstrValue, StringComparison.OrdinalIgnoreCase));
                    break;
                case "BeginsWith":
                    m_groups.Last().Add(media => media[bstrAttribute].StartsWith(bstrValue, StringComparison.OrdinalIgnoreCase));
                    break;
                // This stub throws on any other operator, whereas Windows Media Player queries
                // also accept operators such as Contains and NotEquals.
                default:
                    throw new ArgumentException("Unknown query operator " + bstrOperator);
            }
        }

        public void beginNextGroup()
        {
            m_groups.Add(new List<Func<Media, bool>>());
        }

        internal bool Matches(Media media)
        {
            return m_groups.Any(group => group.All(condition => condition(media)));
        }
    }

    internal class Media : IWMPMedia
    {
        private readonly Dictionary<string, string> m_attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Media(JObject item)
        {
            Members = new List<string>();
            foreach (JProperty property in item.Properties())
            {
                if (property.Value is JArray)
                {
                    Members.AddRange(property.Value.Values<string>());
                }
                else
                {
                    m_attributes[property.Name] = (string)property.Value;
                }
            }
        }

        public List<string> Members { get; private set; }

        // A missing attribute reads as "".
        public string this[string attribute]
        {
            get
            {
                string value;
                return m_attributes.TryGetValue(attribute, out value) ? value : "";
            }
        }

        public string name
        {
            get { return this["Title"]; }
        }

        public bool IsOfType(string mediaType)
        {
            return string.Equals(this["MediaType"], mediaType, StringComparison.OrdinalIgnoreCase);
        }

        public string getItemInfoByAtom(int lAtom)
        {
            return this[MediaLibrary.AtomName(lAtom)];
        }
    }

    internal class Items<T>
    {
        private readonly List<T> m_items;

        public Items(IEnumerable<T> items)
        {
            m_items = items.ToList();
        }

        public int count
        {
            get { return m_items.Count; }
        }

        public T Item(int lIndex)
        {
            return m_items[lIndex];
        }
    }

    internal class Strings : Items<string>, IWMPStringCollection
    {
        public Strings(IEnumerable<string> values) : base(values)
        {
        }
    }

    internal class PlaylistArray : Items<IWMPPlaylist>, IWMPPlaylistArray
    {
        public PlaylistArray(IEnumerable<IWMPPlaylist> playlists) : base(playlists)
        {
        }
    }

    internal class Playlist : Items<IWMPMedia>, IWMPPlaylist
    {
        public Playlist(IEnumerable<IWMPMedia> media) : base(media)
        {
        }

        [IndexerName("Items")]
        public IWMPMedia this[int lIndex]
        {
            get { return Item(lIndex); }
        }

        public IWMPMedia get_Item(int lIndex)
        {
            return Item(lIndex);
        }
    }
}
