/*
 * Runs the background add-in on a test library and lets tests drive and inspect it. Order matters
 * in the constructor. Temp must be set before WriteLibrary, which builds its paths from it. The
 * process-wide environment and the console are set before Initialize and Launch, so anything the
 * add-in creates afterwards sees them. Tests use Client, NewHost, TakeOutput and State, and
 * Dispose calls Uninitialize before it deletes Temp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Microsoft.MediaCenter.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using webmc;

namespace webmc.Tests
{
    /// <summary>
    /// Starts the background add-in once, as the host does, on a library of its own, with the
    /// switcher stand-ins on PATH and the console captured.
    /// </summary>
    public class AddInFixture : IDisposable
    {
        private readonly StringWriter m_output = new StringWriter();
        private readonly WebmcBackgroundAddIn m_addIn = new WebmcBackgroundAddIn();

        public AddInFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output folder to the first folder that holds stubs. TrimEnd is
            // needed because GetDirectoryName of a path that ends in a separator returns that same
            // folder. If no ancestor holds stubs, the walk ends in null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            StubsBin = Path.Combine(root, "stubs", "bin");
            // A new GUID gives each fixture its own folder, and the CreateDirectory calls in
            // WriteLibrary create it.
            Temp = Path.Combine(Path.GetTempPath(), "webmc-tests-" + Guid.NewGuid().ToString("N"));
            WriteLibrary();
            Environment.SetEnvironmentVariable("WEBMC_LIBRARY", Path.Combine(Temp, "library.json"));
            Environment.SetEnvironmentVariable("WEBMC_STATE_DIR", Temp);
            Environment.SetEnvironmentVariable("PATH", StubsBin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            // The synchronized wrapper serializes writes that come from the add-in's other
            // threads.
            Console.SetOut(TextWriter.Synchronized(m_output));

            m_addIn.Initialize(new Dictionary<string, object>(), new Dictionary<string, object>());
            Thread launch = new Thread(() => m_addIn.Launch(new AddInHost()));
            launch.IsBackground = true;
            launch.Start();
            // Waits for the add-in's server. Any HTTP answer, even an error status, ends the loop,
            // while a refused connection comes out of Result as AggregateException. Failures at
            // tries 0 to 99 are retried 100 ms apart, and a failure at try 100 escapes and fails
            // the fixture.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    Client.GetAsync("nothing").Result.Dispose();
                    break;
                }
                catch (AggregateException) when (tries < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public string Temp { get; private set; }
        public string StubsBin { get; private set; }
        public HttpClient Client { get; } = new HttpClient { BaseAddress = new Uri("http://localhost:40960/") };

        /// <summary>
        /// A new Media Center with nothing playing, as Launch makes it.
        /// </summary>
        public void NewHost()
        {
            // Host is static, so the replacement applies to every later request, whichever test
            // sends it.
            WebmcBackgroundAddIn.Host = new BackgroundApplication(new AddInHost());
        }

        public string TakeOutput()
        {
            // Returns the output written since the previous call and then clears it, so no text is
            // returned twice.
            lock (m_output)
            {
                string output = m_output.ToString();
                m_output.GetStringBuilder().Clear();
                return output;
            }
        }

        public string State(string name)
        {
            return File.ReadAllText(Path.Combine(Temp, name)).Trim();
        }

        public void Dispose()
        {
            m_addIn.Uninitialize();
            Directory.Delete(Temp, true);
        }

        private void WriteLibrary()
        {
            List<Dictionary<string, object>> items = new List<Dictionary<string, object>>();
            // Listed out of track order; Alpha's folder has both images, Beta's only the small one.
            items.Add(Track("alpha", "Ann Artist", "Alpha", 10, "Ten"));
            items.Add(Track("alpha", "Ann Artist", "Alpha", 1, "One"));
            items.Add(Track("alpha", "Ann Artist", "Alpha", 2, "Two"));
            items.Add(Track("beta", "Bob Band", "Beta", 1, "Solo"));
            items.Add(Track("gamma", "Cat Crew", "Gamma", 1, "Plain"));
            items.Add(new Dictionary<string, object> { { "MediaType", "Audio" }, { "Title", "Memo" }, { "TrackingID", "t-memo" }, { "SourceURL", Path.Combine(Temp, "memo.mp3") } });
            // Mix's members are TrackingIDs in the form Track builds, such as t-alpha-2 for
            // Alpha's track 2, while Radio and Videos have no members.
            items.Add(Playlist("Mix", "1", "t-alpha-2", "t-beta-1"));
            items.Add(Playlist("Radio", "3"));
            items.Add(Playlist("Videos", "2"));
            Directory.CreateDirectory(Path.Combine(Temp, "alpha"));
            Directory.CreateDirectory(Path.Combine(Temp, "beta"));
            File.WriteAllText(Path.Combine(Temp, "alpha", "Folder.jpg"), "folder-art");
            File.WriteAllText(Path.Combine(Temp, "alpha", "AlbumArtSmall.jpg"), "small-art-alpha");
            File.WriteAllText(Path.Combine(Temp, "beta", "AlbumArtSmall.jpg"), "small-art-beta");
            File.WriteAllText(Path.Combine(Temp, "library.json"), JsonConvert.SerializeObject(items));
        }

        private Dictionary<string, object> Track(string album, string artist, string title, int number, string name)
        {
            return new Dictionary<string, object>
            {
                { "MediaType", "Audio" }, { "Title", name }, { "Author", artist }, { "AlbumID", "a-" + album },
                { "TrackingID", "t-" + album + "-" + number }, { "WM/AlbumArtist", artist }, { "WM/AlbumTitle", title },
                { "WM/TrackNumber", number.ToString() }, { "WM/WMCollectionGroupID", "g-" + album },
                { "WM/WMContentID", "c-" + album + "-" + number }, { "SourceURL", Path.Combine(Temp, album, number + ".mp3") }
            };
        }

        private Dictionary<string, object> Playlist(string title, string contentTypes, params string[] members)
        {
            return new Dictionary<string, object>
            {
                { "MediaType", "Playlist" }, { "Title", title }, { "Description", title + " list" }, { "TrackingID", "p-" + title },
                { "MediaContentTypes", contentTypes }, { "SourceURL", Path.Combine(Temp, title + ".wpl") }, { "Members", members }
            };
        }
    }
}
