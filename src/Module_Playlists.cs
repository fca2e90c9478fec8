/*
 * Lists the playlists in the media library as JSON, each with its Description, Title and
 * TrackingID. The constructor resolves those attribute names to atoms once. Each request builds a
 * query matching either of two MediaContentTypes values, fetches the matching items sorted by
 * title, and reads the mapped attributes from each. Output goes through OutputData, and unexpected
 * failures go through OutputException.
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
    internal class Module_Playlists : IModule, IWebmcModule
    {
        //
        // http://webmc_host:40960/playlists
        //
        public string MYPATH
        {
            get { return "/playlists"; }
        }

        public string USAGE
        {
            get { return MYPATH; }
        }

        /// <summary>
        /// Attribute name to atom index, filled once in the constructor; its keys become the
        /// property names of each playlist object.
        /// </summary>
        private Dictionary<string, int> m_playlistAtoms = new Dictionary<string, int>();

        public Module_Playlists()
        {
            IWMPMediaCollection2 mediaCollection = (IWMPMediaCollection2)WebmcBackgroundAddIn.Host.Player.mediaCollection;

            string[] playlistColumns = new string[]
            {
                "Description",
                "Title",
                "TrackingID"
            };

            foreach (string s in playlistColumns)
            {
                m_playlistAtoms.Add(s, mediaCollection.getMediaAtom(s));
            }
        }

        public ProcessingResult Process(RequestContext context)
        {
            if (!context.Request.Uri.AbsolutePath.StartsWith(MYPATH))
            {
                return ProcessingResult.Continue;
            }

            // MYPATH has no trailing slash, so StartsWith alone would also match /playlistsfoo.
            // This check requires the file name of the path to be a suffix of "playlists". For
            // /playlists.json the name is "playlists" and passes, /playlistsfoo is passed on with
            // Continue, and /playlists/ gives an empty name, which also passes.
            if (!(MYPATH.EndsWith(Path.GetFileNameWithoutExtension(context.Request.Uri.AbsolutePath))))
            {
                return ProcessingResult.Continue;
            }

            try
            {
                JObject jsonObject = new JObject();
                JArray jsonArray = new JArray();
                JObject trackObject = null;

                IWMPMediaCollection2 mediaCollection = (IWMPMediaCollection2)WebmcBackgroundAddIn.Host.Player.mediaCollection;
                IWMPQuery query;
                IWMPMedia track;
                IWMPPlaylist playlist;

                try
                {
                    query = mediaCollection.createQuery();
                    query.addCondition("MediaContentTypes", "Equals", "1");

                    // beginNextGroup starts a new OR group, so the query matches items whose
                    // MediaContentTypes equals 1 or equals 3.
                    query.beginNextGroup();
                    query.addCondition("MediaContentTypes", "Equals", "3");

                    // Fetches items of the playlist media type sorted by Title ascending; a
                    // failure here becomes a 400 carrying the exception text.
                    playlist = mediaCollection.getPlaylistByQuery(query, "playlist", "Title", true);
                }
                catch (Exception ex)
                {
                    throw new HttpException(HttpStatusCode.BadRequest, "getPlaylistByQuery failed:" + ex.ToString());
                }

                // Each item in the result is one playlist. An empty library yields an empty
                // playlistsArray rather than an error.
                for (int count = 0; count < playlist.count; count++)
                {
                    track = playlist[count];
                    trackObject = new JObject();

                    foreach (KeyValuePair<string, int> pair in m_playlistAtoms)
                    {
                        trackObject.Add(pair.Key, track.getItemInfoByAtom(pair.Value));
                    }

                    jsonArray.Add(trackObject);
                }
                jsonObject.Add("playlistsArray", jsonArray);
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
