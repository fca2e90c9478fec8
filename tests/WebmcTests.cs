/*
 * Exercises the webmc add-in end to end over HTTP through a shared fixture's client, checking
 * status codes, headers and bodies for the missing page, images, static files, library JSON,
 * playback, volume, sound and display switching, and the foreground entry points. Small helpers
 * build the request, assert the expected status and decode the body as bytes, text or JSON. Tests
 * that depend on playback state call NewHost first, and tests that read console output drain it
 * with TakeOutput before acting, so earlier tests cannot leak into their assertions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Microsoft.MediaCenter.Hosting;
using Newtonsoft.Json.Linq;
using Xunit;

namespace webmc.Tests
{
    /// <summary>
    /// xUnit creates one AddInFixture for the whole class, so the server, host and output buffer
    /// are shared across these tests.
    /// </summary>
    public class WebmcTests : IClassFixture<AddInFixture>
    {
        private readonly AddInFixture m_fixture;

        public WebmcTests(AddInFixture fixture)
        {
            m_fixture = fixture;
        }

        /// <summary>
        /// Defaults to GET. The header is added without validation so a date string reaches the
        /// server exactly as given. The call blocks on Result.
        /// </summary>
        private HttpResponseMessage Send(string path, HttpMethod method = null, string ifModifiedSince = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(method ?? HttpMethod.Get, path);
            if (ifModifiedSince != null)
            {
                request.Headers.TryAddWithoutValidation("If-Modified-Since", ifModifiedSince);
            }
            return m_fixture.Client.SendAsync(request).Result;
        }

        private static byte[] Content(HttpResponseMessage response)
        {
            return response.Content.ReadAsByteArrayAsync().Result;
        }

        /// <summary>
        /// Asserts the given status, whatever it is, and returns the body as UTF-8 text so callers
        /// can check the error or usage message.
        /// </summary>
        private string Fails(string path, HttpStatusCode status)
        {
            HttpResponseMessage response = Send(path);
            Assert.Equal(status, response.StatusCode);
            return Encoding.UTF8.GetString(Content(response));
        }

        /// <summary>
        /// Every successful fetch goes through here, so a non-200 reply fails the test before any
        /// parsing.
        /// </summary>
        private byte[] Bytes(string path)
        {
            HttpResponseMessage response = Send(path);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return Content(response);
        }

        private JObject Json(string path)
        {
            return JObject.Parse(Encoding.UTF8.GetString(Bytes(path)));
        }

        /// <summary>
        /// Projects one property from every element of a JSON array. An element lacking the key
        /// yields null rather than throwing.
        /// </summary>
        private static string[] Values(JToken array, string key)
        {
            return array.Select(item => (string)item[key]).ToArray();
        }

        // The server, the missing page, images and files.

        [Fact]
        public void UnknownPathGivesMissingPageWithEveryUsageAndVersion()
        {
            // A path no handler knows answers 400 with a page echoing the path after a leading
            // slash.
            string page = Fails("nothing", HttpStatusCode.BadRequest);
            Assert.Contains("Missing Page: /nothing", page);
            // The missing page doubles as help, so every route's usage line must appear in it.
            foreach (string usage in new[] { "/mediametadata<br>", "/artwork/TrackingID", "/albums/[a-z]", "/albumtracks/[a-z]", "/images/imagename",
                "/play/WMContentID", "/playlists<br>", "/playrate/stop|pause|play|ff1", "/queue/WMContentID", "/soundswitch/1|2|...",
                "/displayswitch/external|internal|clone|extend", "/tracks/WMContentID", "/unknownalbums", "/volume/Up|Down|Mute|Unmute|(0:50)" })
            {
                Assert.Contains(usage, page);
            }
            Assert.Contains("ProductName = webmc", page);
        }

        [Fact]
        public void ImageComesAsPngWithLastModifiedAndNotModifiedAfter()
        {
            HttpResponseMessage response = Send("images/icon_small_play.png");
            Assert.Equal("image/png", response.Content.Headers.ContentType.MediaType);
            byte[] png = Content(response);
            // The first four bytes must be the standard PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            string lastModified = response.Content.Headers.GetValues("Last-Modified").Single();

            // Echoing the server's own Last-Modified back as If-Modified-Since must give 304 with
            // an empty body.
            HttpResponseMessage notModified = Send("images/icon_small_play.png", null, lastModified);
            Assert.Equal(HttpStatusCode.NotModified, notModified.StatusCode);
            Assert.Empty(Content(notModified));

            // A date older than the file's gives a full 200 whose bytes match the first reply.
            HttpResponseMessage older = Send("images/icon_small_play.png", null, "Sat, 01 Jan 2000 00:00:00 GMT");
            Assert.Equal(HttpStatusCode.OK, older.StatusCode);
            Assert.Equal(png, Content(older));

            // HEAD answers 200 but sends no body.
            HttpResponseMessage head = Send("images/icon_small_play.png", HttpMethod.Head);
            Assert.Equal(HttpStatusCode.OK, head.StatusCode);
            Assert.Empty(Content(head));
        }

        [Fact]
        public void ImageErrorsGiveTheirStatus()
        {
            // An unknown image name is echoed in the 400 body, while an empty name gives only the
            // usage string.
            Assert.Contains("nosuch", Fails("images/nosuch.png", HttpStatusCode.BadRequest));
            Assert.Equal("/images/imagename", Fails("images/", HttpStatusCode.BadRequest));
            // A resource that is not a bitmap goes to the general handler.
            Assert.Contains("cast", Fails("images/Button.png", HttpStatusCode.InternalServerError));
        }

        [Fact]
        public void FileUnderHtDocsComesBack()
        {
            // The served folder is CommonApplicationData\webmc\webmc\htdocs, created here in case
            // it does not exist yet.
            string htdocs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "webmc", "webmc", "htdocs");
            // A GUID-based name keeps this file from clashing with anything already in the folder.
            string name = "test-" + Guid.NewGuid().ToString("N") + ".html";
            Directory.CreateDirectory(htdocs);
            File.WriteAllText(Path.Combine(htdocs, name), "<p>remote</p>");
            // The finally block deletes the file even when the assertion fails.
            try
            {
                Assert.Equal("<p>remote</p>", Encoding.UTF8.GetString(Bytes("files/" + name)));
            }
            finally
            {
                File.Delete(Path.Combine(htdocs, name));
            }
            // Once the file is gone the same path must give 400, which shows the content came from
            // disk.
            Fails("files/" + name, HttpStatusCode.BadRequest);
        }

        // The library.

        [Fact]
        public void AlbumsMatchAlbumArtistLetters()
        {
            // The letters "an" select only the album titled Alpha.
            JToken albums = Json("albums/an.json")["albumsArray"];
            Assert.Equal(new[] { "Alpha" }, Values(albums, "WM/AlbumTitle"));
            // Each album object carries exactly 10 properties.
            Assert.Equal(10, ((JObject)albums[0]).Count);
            // Letters that match nothing give an empty array, not an error.
            Assert.Empty(Json("albums/x.json")["albumsArray"]);
            Assert.Equal("/albums/[a-z]", Fails("albums/", HttpStatusCode.BadRequest));
        }

        [Fact]
        public void AlbumTracksHoldEveryTrackOfTheAlbum()
        {
            JToken albums = Json("albumtracks/b.json")["albumsArray"];
            Assert.Equal(new[] { "Beta" }, Values(albums, "WM/AlbumTitle"));
            Assert.Equal(new[] { "Solo" }, Values(albums[0]["tracksArray"], "Title"));
            // Matching is case-insensitive, since "A" still finds Alpha. Its tracks come back as
            // Ten, One, Two here, while tracks/g-alpha below lists One, Two, Ten.
            Assert.Equal(new[] { "Ten", "One", "Two" }, Values(Json("albumtracks/A.json")["albumsArray"][0]["tracksArray"], "Title"));
        }

        [Fact]
        public void TracksAreFoundByEachKindOfId()
        {
            // The id prefix picks the lookup: c- and t- give a single track, g- the album's tracks
            // in order, and p- the tracks of a playlist.
            Assert.Equal(new[] { "Two" }, Values(Json("tracks/c-alpha-2.json")["tracksArray"], "Title"));
            Assert.Equal(new[] { "One", "Two", "Ten" }, Values(Json("tracks/g-alpha.json")["tracksArray"], "Title"));
            Assert.Equal(new[] { "Solo" }, Values(Json("tracks/t-beta-1.json")["tracksArray"], "Title"));
            Assert.Equal(new[] { "Two", "Solo" }, Values(Json("tracks/p-Mix.json")["tracksArray"], "Title"));
            // Each track object carries exactly 9 properties.
            Assert.Equal(9, ((JObject)Json("tracks/t-beta-1.json")["tracksArray"][0]).Count);
            Assert.Contains("nomatch", Fails("tracks/nomatch.json", HttpStatusCode.BadRequest));
        }

        [Fact]
        public void UnknownAlbumsAreTheTracksWithoutAlbum()
        {
            // Only the track with no album, Memo, is listed.
            Assert.Equal(new[] { "Memo" }, Values(Json("unknownalbums.json")["tracksArray"], "Title"));
        }

        [Fact]
        public void PlaylistsAreThoseOfContentTypeOneOrThree()
        {
            JToken playlists = Json("playlists.json")["playlistsArray"];
            Assert.Equal(new[] { "Mix", "Radio" }, Values(playlists, "Title"));
            // Playlist objects carry a Description and a TrackingID of the form p-Title, which is
            // the id tracks/ and play/ accept.
            Assert.Equal("Mix list", (string)playlists[0]["Description"]);
            Assert.Equal("p-Mix", (string)playlists[0]["TrackingID"]);
        }

        [Fact]
        public void HtmlAndPlainFormsWrapTheJsonInPre()
        {
            // Both the .html suffix and no suffix give HTML with the JSON inside pre, its quotes
            // escaped as &quot;.
            foreach (string path in new[] { "playlists.html", "playlists" })
            {
                string page = Encoding.UTF8.GetString(Bytes(path));
                Assert.StartsWith("<html>", page);
                Assert.Contains("<pre>", page);
                Assert.Contains("&quot;Title&quot;: &quot;Mix&quot;", page);
            }
        }

        [Fact]
        public void ArtworkPrefersFolderThenSmallThenDrawsTheTitle()
        {
            Assert.Equal("folder-art", Encoding.ASCII.GetString(Bytes("artwork/t-alpha-1.png")));
            Assert.Equal("small-art-beta", Encoding.ASCII.GetString(Bytes("artwork/t-beta-1.png")));
            // The untitled-art case is decoded back into a bitmap so its pixels can be inspected.
            using (Bitmap drawn = new Bitmap(new MemoryStream(Bytes("artwork/t-gamma-1.png"))))
            {
                Assert.Equal(200, drawn.Width);
                // The bottom-right pixel serves as the background colour. Any differing pixel in
                // the top 40 rows counts as drawn title text.
                Color corner = drawn.GetPixel(199, 199);
                bool written = false;
                for (int x = 0; x < 200 && !written; x++)
                {
                    for (int y = 0; y < 40 && !written; y++)
                    {
                        written = drawn.GetPixel(x, y) != corner;
                    }
                }
                Assert.True(written, "no title drawn");
            }
            // A track with no art source at all gives 400 naming the id.
            Assert.Contains("t-none", Fails("artwork/t-none.png", HttpStatusCode.BadRequest));
        }

        // Playback and control.

        [Fact]
        public void PlayReplacesAndQueueAppendsInTrackOrder()
        {
            // A fresh host and a drained output buffer ensure the queue line comes only from the
            // calls below.
            m_fixture.NewHost();
            m_fixture.TakeOutput();
            Json("play/g-alpha.json");
            // Expected order is by track number: 1, 2, 10, joined with " | ".
            string alpha = string.Join(" | ", new[] { 1, 2, 10 }.Select(n => Path.Combine(m_fixture.Temp, "alpha", n + ".mp3")));
            Assert.EndsWith("queue (Audio): " + alpha, m_fixture.TakeOutput().Trim());
            Json("queue/c-beta-1.json");
            // queue appends beta's track after the three alpha tracks instead of replacing them.
            Assert.EndsWith(alpha + " | " + Path.Combine(m_fixture.Temp, "beta", "1.mp3"), m_fixture.TakeOutput().Trim());
            Json("play/p-Mix.json");
            // Playing a playlist queues the .wpl file itself, not its individual tracks.
            Assert.EndsWith("queue (Audio): " + Path.Combine(m_fixture.Temp, "Mix.wpl"), m_fixture.TakeOutput().Trim());
            Assert.Contains("nomatch", Fails("play/nomatch", HttpStatusCode.BadRequest));
            Assert.Equal("/play/WMContentID|WMCollectionGroupID|TrackingID", Fails("play/", HttpStatusCode.BadRequest));
        }

        [Fact]
        public void PlayRateNamesSetTheTransport()
        {
            m_fixture.NewHost();
            // On a fresh host nothing has played yet, so no transport exists and playrate gives
            // 500.
            Assert.Equal("No MediaTransport", Fails("playrate/play", HttpStatusCode.InternalServerError));
            Json("play/c-beta-1.json");
            Json("playrate/pause.json");
            Assert.Equal("Paused", (string)Json("mediametadata.json")["PlayState"]);
            Json("playrate/ff1.json");
            // ff1 reads back as a PlayRate of "3".
            Assert.Equal("3", (string)Json("mediametadata.json")["PlayRate"]);
            // Rate names are case-insensitive. An unknown name gives 400 listing the valid ones,
            // among them slowmotion3.
            Json("playrate/STOP.json");
            Assert.Equal("Stopped", (string)Json("mediametadata.json")["PlayState"]);
            Assert.Contains("slowmotion3", Fails("playrate/fast", HttpStatusCode.BadRequest));
        }

        [Fact]
        public void VolumeStepsMutesAndReachesALevel()
        {
            // Starting with a step down leaves room for the following step up to be strictly
            // higher.
            int start = (int)Json("volume/Down.json")["volumeLevel"];
            Assert.True((int)Json("volume/up.json")["volumeLevel"] > start);
            Json("volume/Mute.json");
            // The mute flag is read straight from the host's mixer, not from the JSON reply.
            Assert.True(WebmcBackgroundAddIn.Host.AudioMixer.Mute);
            Json("volume/UNMUTE.json");
            Assert.False(WebmcBackgroundAddIn.Host.AudioMixer.Mute);
            // Level 25 must be reached both from above (40) and from below (10). The raw value
            // divided by 1310.7 and truncated must be 25, so it lies from 32768 up to 34078.
            foreach (string from in new[] { "40", "10" })
            {
                Json("volume/" + from + ".json");
                Assert.Equal(25, (int)((int)Json("volume/25.json")["volumeLevel"] / 1310.7));
            }
            // 51 lies outside 0 to 50, and x is not a number. Both give 400.
            Fails("volume/51", HttpStatusCode.BadRequest);
            Fails("volume/x", HttpStatusCode.BadRequest);
        }

        [Fact]
        public void MediaMetadataShowsStateBeforeAndAfterPlay()
        {
            m_fixture.NewHost();
            JObject before = Json("mediametadata.json");
            Assert.Equal("Undefined", (string)before["PlayState"]);
            // Before any play the reply carries x-no and x-yes diagnostic keys naming which host
            // objects could be reached.
            Assert.NotNull(before["x-no-WebmcBackgroundAddIn.Host.MediaExperience-2"]);
            Assert.NotNull(before["x-yes-Microsoft.MediaCenter.Hosting.AddInHost.Current"]);

            Json("play/c-alpha-10.json");
            // The duration is set in seconds directly on the host. 3725 s is 1 h 2 min 5 s, so it
            // must render as 01:02:05.
            WebmcBackgroundAddIn.Host.MediaMetadata["TrackDuration"] = "3725";
            JObject after = Json("mediametadata.json");
            Assert.Equal("Playing", (string)after["PlayState"]);
            Assert.Equal("01:02:05", (string)after["TrackDuration"]);
            // The title falls back to the played file's name.
            Assert.Equal("10.mp3", (string)after["Title"]);
            Assert.NotNull(after["Position"]);
            Assert.NotNull(after["Buffering"]);
            Assert.NotNull(after["x-yes-Microsoft.MediaCenter.Hosting.AddInHost.Current.MediaCenterEnvironment.MediaExperience"]);
        }

        [Fact]
        public void SoundSwitchRunsTheSwitcherOrReportsItMissing()
        {
            JObject switched = Json("soundswitch/3.json");
            // The reply's key is the request path itself, and its value reports success as a
            // string.
            Assert.Equal("True", (string)switched["/soundswitch/3.json"]);
            Assert.Equal("3", (string)switched["x-deviceNumber"]);
            Assert.EndsWith("setaudio_itemn.exe", (string)switched["x-binaryPath"]);
            // The stub switcher records the device number it was given, which shows the request
            // reached it.
            Assert.Equal("3", m_fixture.State("webmc-audio-device"));
            Fails("soundswitch/51", HttpStatusCode.BadRequest);

            string path = Environment.GetEnvironmentVariable("PATH");
            // Dropping the stubs folder from PATH leaves no switcher to run. The call still
            // answers 200, with False and an x-exception entry.
            Environment.SetEnvironmentVariable("PATH", path.Replace(m_fixture.StubsBin + Path.PathSeparator, ""));
            try
            {
                JObject missing = Json("soundswitch/4.json");
                Assert.Equal("False", (string)missing["/soundswitch/4.json"]);
                Assert.NotNull(missing["x-exception"]);
            }
            finally
            {
                // PATH is restored even on failure, so later tests still find the stubs.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void DisplaySwitchRunsTheSwitcherWithTheMode()
        {
            Assert.Equal("True", (string)Json("displayswitch/Extend.json")["/displayswitch/Extend.json"]);
            // Extend reaches the display switcher as /extend. An unknown mode such as mirror gives
            // 400.
            Assert.Equal("/extend", m_fixture.State("webmc-display-mode"));
            Fails("displayswitch/mirror", HttpStatusCode.BadRequest);
        }

        // The foreground entry points and the dialog.

        private static void Launch(IAddInModule addIn)
        {
            // Each add-in is initialized with empty dictionaries before Launch, and gets a new
            // AddInHost.
            addIn.Initialize(new Dictionary<string, object>(), new Dictionary<string, object>());
            ((IAddInEntryPoint)addIn).Launch(new AddInHost());
        }

        [Fact]
        public void MenuEntryGoesToTheMenuPage()
        {
            m_fixture.TakeOutput();
            Launch(new WebmcForegroundAddIn0());
            string output = m_fixture.TakeOutput();
            // The menu entry navigates to the Menu resource page with the foreground application
            // attached.
            Assert.Contains("page: resx://webmc/webmc.Resources/Menu (", output);
            Assert.Contains("Application = webmc.ForegroundApplication", output);
        }

        [Fact]
        public void AudioEntriesSwitchToTheirDevice()
        {
            // Entries 1 and 2 each pass their own number to the audio switcher.
            Launch(new WebmcForegroundAddIn1());
            Assert.Equal("1", m_fixture.State("webmc-audio-device"));
            Launch(new WebmcForegroundAddIn2());
            Assert.Equal("2", m_fixture.State("webmc-audio-device"));
        }

        [Fact]
        public void StartShowsADialogWithTheCaption()
        {
            m_fixture.NewHost();
            m_fixture.TakeOutput();
            WebmcBackgroundAddIn.Host.Start();
            // Start shows a dialog whose text includes the CommonApplicationData path, with an Ok
            // button and a 5-second timeout.
            Assert.Contains("dialog: [Background Application Interface] The background application did something. " + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + " [Ok] timeout 5 s", m_fixture.TakeOutput());
        }
    }
}
