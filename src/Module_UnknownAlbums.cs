/*
 * Lists the audio tracks whose AlbumID equals an empty string, returning a fixed set of attributes
 * for each track as JSON sorted by Author. The constructor resolves the attribute names to atoms
 * once, and each request reads every matched track through that map. Output goes through
 * OutputData, and unexpected failures go through OutputException.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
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
    internal class Module_UnknownAlbums : IModule, IWebmcModule
    {
        //
        // http://webmc_host:40960/unknownalbums
        //
        public string MYPATH
        {
            get { return "/unknownalbums"; }
        }

        public string USAGE
        {
            get { return MYPATH; }
        }

        /// <summary>
        /// Attribute name to atom index, filled once in the constructor. Every key becomes a
        /// property of each track object, so adding a name here adds a field to the response.
        /// </summary>
        private Dictionary<string, int> m_trackMediaAtoms = new Dictionary<string, int>();

        public Module_UnknownAlbums()
        {
            IWMPMediaCollection2 mediaCollection = (IWMPMediaCollection2)WebmcBackgroundAddIn.Host.Player.mediaCollection;

            string[] trackColumns = new string[]
            {
                "Author",
                "AlbumID",
                "Title",
                "TrackingID",
                "WM/AlbumArtist",
                "WM/AlbumTitle",
                "WM/Genre",
                "WM/WMCollectionID",
                "WM/WMCollectionGroupID",
                "WM/WMContentID",
                "WM/Year"
            };

            foreach (string s in trackColumns)
            {
                m_trackMediaAtoms.Add(s, mediaCollection.getMediaAtom(s));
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
                JObject trackObject = null;
                IWMPMediaCollection2 mediaCollection = (IWMPMediaCollection2)WebmcBackgroundAddIn.Host.Player.mediaCollection;

                // Same suffix test as the playlists module: /unknownalbums.json passes, while a
                // longer name such as /unknownalbumsx returns Continue. Here the test runs inside
                // the try, after the media collection is fetched.
                if (!(MYPATH.EndsWith(Path.GetFileNameWithoutExtension(context.Request.Uri.AbsolutePath))))
                {
                    return ProcessingResult.Continue;
                }

                IWMPQuery query = mediaCollection.createQuery();

                // Matches on an exact empty value of AlbumID, with the tracks sorted by Author
                // ascending.
                query.addCondition("AlbumID", "Equals", "");
                IWMPPlaylist albumTracks = mediaCollection.getPlaylistByQuery(query, "Audio", "Author", true);
                IWMPMedia track = null;

                // Every matching track becomes one JSON object, so the array length equals the
                // number of such tracks; no match gives an empty tracksArray.
                for (int count = 0; count < albumTracks.count; count++)
                {
                    track = albumTracks[count];
                    trackObject = new JObject();

                    foreach (KeyValuePair<string, int> pair in m_trackMediaAtoms)
                    {
                        trackObject.Add(pair.Key, track.getItemInfoByAtom(pair.Value));
                    }

                    jsonArray.Add(trackObject);
                }

                jsonObject.Add("tracksArray", jsonArray);
                jsonObject.Add(context.Request.Uri.AbsolutePath, true.ToString());
                return OutputData.Output(context, jsonObject);
            }
            catch (HttpException hex)
            {
                throw hex;
            }
            catch (Exception ex)
            {
                return OutputException.Output(context, ex);
            }
        }
    }
}
