/*
 * Serves /albumtracks/ requests by listing, as JSON, the audio albums whose album artist begins
 * with a given prefix, each album with its tracks. The constructor resolves the needed attribute
 * names to atom indexes once, from the player's media collection. Process then queries the album
 * IDs, fetches each album's tracks and copies those atoms into JSON objects. Requests for other
 * paths are passed on to the next module.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter.Interop;
using WMPLib;
using System.Media;
using System.Diagnostics;

using HttpServer;
using HttpServer.Exceptions;
using HttpServer.Authentication;
using HttpServer.Sessions;
using HttpServer.Messages;
using HttpServer.Headers;
using HttpServer.Modules;

using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using HttpServer.Logging;

namespace webmc
{
    /*
        /albumtracks/any.matching.wma.filename.with.periods.in.it
    */
    class Module_AlbumTracks : IModule, IWebmcModule
    {
        public string MYPATH
        {
            get { return "/albumtracks/"; }
        }
        public string USAGE
        {
            get { return MYPATH + "[a-z]"; }
        }
        /// <summary>
        /// Maps attribute name to atom index and is filled in the constructor. The key becomes the
        /// JSON property name of an album-level field, and the values are read from the album's
        /// first track.
        /// </summary>
        private Dictionary<string, int> m_albumMediaAtoms = new Dictionary<string, int>();
        private Dictionary<string, int> m_trackMediaAtoms = new Dictionary<string, int>();

        public Module_AlbumTracks()
        {
            // Needs the shared player. If the player cannot be created, Player throws and this
            // module cannot be constructed.
            var collection = (IWMPMediaCollection2)WebmcBackgroundAddIn.Host.Player.mediaCollection;
            string[] atoms;

            atoms = new[] { "Author", "AlbumID", "TrackingID", "WM/AlbumArtist", "WM/AlbumTitle", "WM/Genre", "WM/WMCollectionID", "WM/WMCollectionGroupID", "WM/WMContentID", "WM/Year" };
            foreach (string atom in atoms)
            {
                m_albumMediaAtoms.Add(atom, collection.getMediaAtom(atom));
            }

            atoms = new[] { "Title", "TrackingID", "WM/AlbumArtist", "WM/AlbumTitle", "WM/Genre", "WM/WMCollectionID", "WM/WMCollectionGroupID", "WM/WMContentID", "WM/TrackNumber" };
            foreach (string atom in atoms)
            {
                m_trackMediaAtoms.Add(atom, collection.getMediaAtom(atom));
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
                JObject result = new JObject();
                JArray aResult = new JArray();
                IWMPMediaCollection2 collection = (IWMPMediaCollection2)WebmcBackgroundAddIn.Host.Player.mediaCollection;
                // Uses only the file name without its extension, and does not URL-decode it. So
                // /albumtracks/The.Band.wma gives The.Band, /albumtracks/The.Band gives only The,
                // and /albumtracks/ gives an empty string and a 400.
                string strFilter = Path.GetFileNameWithoutExtension(context.Request.Uri.AbsolutePath);
                if (strFilter.Length == 0)
                {
                    throw new HttpException(System.Net.HttpStatusCode.BadRequest, USAGE);
                }
                IWMPQuery query = collection.createQuery();
                if (strFilter.Length > 0)
                {
                    query.addCondition("WM/AlbumArtist", "BeginsWith", strFilter);
                }
                IWMPStringCollection albumIDs;
                try
                {
                    // Returns the AlbumID values of matching audio items, sorted ascending by
                    // Author. A failure becomes a 400 that includes the prefix.
                    albumIDs = collection.getStringCollectionByQuery("AlbumID", query, "Audio", "Author", true);
                }
                catch (Exception e)
                {
                    throw new HttpException(System.Net.HttpStatusCode.BadRequest, "getStringCollectionByQuery failed with query " + strFilter + ": " + e.ToString());
                }
                for (int ialbumkey = 0; ialbumkey < albumIDs.count; ialbumkey++)
                {
                    query = collection.createQuery();
                    query.addCondition("AlbumID", "Equals", albumIDs.Item(ialbumkey));
                    // Gets every audio track of one album, sorted by album artist.
                    IWMPPlaylist list = collection.getPlaylistByQuery(query, "Audio", "WM/AlbumArtist", true);
                    JObject oAlbum = new JObject();
                    IWMPMedia list_media = list[0];
                    // Album fields come from the first track. The artist prefix is checked again
                    // here, ignoring case, and any album that fails the check is left out of the
                    // output.
                    if (list_media.getItemInfoByAtom(m_albumMediaAtoms["WM/AlbumArtist"]).StartsWith(strFilter, StringComparison.InvariantCultureIgnoreCase))
                    {
                        foreach (KeyValuePair<string, int> atom in m_albumMediaAtoms)
                            oAlbum.Add(atom.Key, list_media.getItemInfoByAtom(atom.Value));
                        JArray aTracks = new JArray();
                        for (int itrackkey = 0; itrackkey < list.count; itrackkey++)
                        {
                            list_media = list[itrackkey];
                            JObject oTrack = new JObject();
                            foreach (KeyValuePair<string, int> atom in m_trackMediaAtoms)
                                oTrack.Add(atom.Key, list_media.getItemInfoByAtom(atom.Value));
                            aTracks.Add(oTrack);
                        }
                        oAlbum.Add("tracksArray", aTracks);
                        aResult.Add(oAlbum);
                    }
                }
                result.Add("albumsArray", aResult);
                // Adds a property named after the request path with the string value True, for
                // example "/albumtracks/a.wma": "True".
                result.Add(context.Request.Uri.AbsolutePath, true.ToString());
                return OutputData.Output(context, result);
            }
            catch (HttpException e)
            {
                // HttpExceptions go on to the server with their status. Any other error is turned
                // into a response by OutputException.
                throw e;
            }
            catch (Exception e)
            {
                return OutputException.Output(context, e);
            }
        }
    }
}
