/*
 * Serves JSON lists of music albums whose album artist starts with a prefix taken from the request
 * path, reading the Windows Media Player library that the background add-in host exposes. The
 * constructor resolves a fixed set of attribute names to media atoms once. Each request reuses
 * that map twice: to test the album artist, and to fill one JSON object per album. A request first
 * collects the matching AlbumID values, then runs one playlist query per album and reads only its
 * first track. Results go out through OutputData, and unexpected failures become an error page
 * through OutputException.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Net;
using HttpServer;
using HttpServer.Rules;
using HttpServer.Resources;
using HttpServer.Modules;
using HttpServer.Helpers;
using HttpServer.Headers;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using WMPLib;

namespace webmc
{
    internal class Module_Albums : IModule, IWebmcModule
    {
        //
        // http://webmc_host:40960/albums/ *
        //
        public string MYPATH
        {
            get { return "/albums/"; }
        }

        public string USAGE
        {
            get { return MYPATH + "[a-z]"; }
        }

        /// <summary>
        /// Maps each attribute name to the atom index returned by getMediaAtom. The keys become the
        /// property names of every album object in the response.
        /// </summary>
        private Dictionary<string, int> m_albumMediaAtoms = new Dictionary<string, int>();

        /// <summary>
        /// Runs when WebmcBackgroundAddIn.Launch builds its module list, after Host has been set,
        /// so the player's media collection is reachable here; a repeated name in albumColumns
        /// would make Add throw.
        /// </summary>
        public Module_Albums()
        {
            IWMPMediaCollection2 mediaCollection = (IWMPMediaCollection2)WebmcBackgroundAddIn.Host.Player.mediaCollection;

            string[] albumColumns = new string[]
            {
                "Author",
                "AlbumID",
                "TrackingID",
                "WM/AlbumArtist",
                "WM/AlbumTitle",
                "WM/Genre",
                "WM/WMCollectionID",
                "WM/WMCollectionGroupID",
                "WM/WMContentID",
                "WM/Year"
            };

            foreach (string s in albumColumns)
            {
                m_albumMediaAtoms.Add(s, mediaCollection.getMediaAtom(s));
            }
        }

        public ProcessingResult Process(RequestContext context)
        {
            if (!context.Request.Uri.AbsolutePath.StartsWith(MYPATH))
            {
                return ProcessingResult.Continue;
            }

            try
            {
                JObject jsonObject = new JObject();
                JArray jsonArray = new JArray();
                JObject albumObject = null;

                IWMPMediaCollection2 mediaCollection = (IWMPMediaCollection2)WebmcBackgroundAddIn.Host.Player.mediaCollection;
                IWMPQuery query;
                IWMPStringCollection allAlbumIDs;
                IWMPPlaylist albumTracks;
                IWMPMedia firstTrackOfAlbum;

                string firstLetter = Path.GetFileNameWithoutExtension(context.Request.Uri.AbsolutePath);
                if (firstLetter.Length == 0)
                {
                    throw new HttpException(HttpStatusCode.BadRequest, USAGE);
                }

                query = mediaCollection.createQuery();

                if (firstLetter.Length > 0)
                {
                    query.addCondition("WM/AlbumArtist", "BeginsWith", firstLetter);
                }

                try
                {
                    // Asks for the AlbumID values of audio items matching the prefix, sorted by
                    // Author ascending. A library failure is reported as a 400 that carries the
                    // prefix and the exception text.
                    allAlbumIDs = mediaCollection.getStringCollectionByQuery("AlbumID", query, "Audio", "Author", true);
                }
                catch (Exception ex)
                {
                    throw new HttpException(HttpStatusCode.BadRequest, "getStringCollectionByQuery failed with query " + firstLetter + ": " + ex.ToString());
                }

                // One extra query runs per album id, so the work grows with the number of matching
                // albums.
                for (int count = 0; count < allAlbumIDs.count; count++)
                {
                    query = mediaCollection.createQuery();

                    query.addCondition("AlbumID", "Equals", allAlbumIDs.Item(count));

                    albumTracks = mediaCollection.getPlaylistByQuery(query, "Audio", "WM/AlbumArtist", true);

                    albumObject = new JObject();

                    // We need a track that begins with firstLetter for testing
                    firstTrackOfAlbum = albumTracks[0];

                    // The prefix test is repeated here without regard to case on the album's first
                    // track. An album goes into the array only if that track's album artist starts
                    // with the prefix; other albums are silently left out.
                    if (firstTrackOfAlbum.getItemInfoByAtom(m_albumMediaAtoms["WM/AlbumArtist"]).StartsWith(firstLetter, StringComparison.InvariantCultureIgnoreCase))
                    {
                        foreach (KeyValuePair<string, int> pair in m_albumMediaAtoms)
                        {
                            albumObject.Add(pair.Key, firstTrackOfAlbum.getItemInfoByAtom(pair.Value));
                        }

                        jsonArray.Add(albumObject);
                    }
                }
                jsonObject.Add("albumsArray", jsonArray);
                // The request path is echoed as a key with the string "True" to mark success, as
                // in the other modules.
                jsonObject.Add(context.Request.Uri.AbsolutePath, true.ToString());

                return OutputData.Output(context, jsonObject);
            }
            catch (HttpException hex)
            {
                // HTTP errors are passed up to the server so their status code reaches the client;
                // any other exception becomes a 500 page.
                throw hex;
            }
            catch (Exception ex)
            {
                return OutputException.Output(context, ex);
            }
        }
    }
}
