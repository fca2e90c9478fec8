/*
 * Resolves an identifier from the request path to a list of media URLs and hands them to Media
 * Center for playback; the play and queue modules both use it. It tries the identifier in turn as
 * a content id, then a collection group id on audio items, then a tracking id on playlists,
 * stopping at the first kind that yields any result. The URLs come back sorted by track number and
 * are sent one by one to PlayMedia. The queue flag decides whether the first one replaces current
 * playback.
 */
using System;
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
    internal class PlayQueue
    {
        public static ProcessingResult Process(RequestContext context, bool queue, string MYPATH, string USAGE)
        {
            try
            {
                JObject jsonObject = new JObject();
                MediaCenterEnvironment mce = WebmcBackgroundAddIn.Host.MediaCenterEnvironment;
                IWMPMediaCollection2 mediaCollection = (IWMPMediaCollection2)WebmcBackgroundAddIn.Host.Player.mediaCollection;
                IWMPQuery query;
                IWMPStringCollection tracks = null;

                // The identifier is the last path segment without its extension. It is unescaped
                // before each use, so percent-encoded characters in it are matched literally.
                string guid = Path.GetFileNameWithoutExtension(context.Request.Uri.AbsolutePath);
                if (guid.Length == 0)
                {
                    throw new HttpException(HttpStatusCode.BadRequest, USAGE);
                }

                if (mce == null)
                {
                    throw new HttpException(HttpStatusCode.InternalServerError, "No MediaCenterEnvironment");
                }

                if (mediaCollection == null)
                {                    
                    throw new HttpException(HttpStatusCode.InternalServerError, "No mediaCollection");
                }

                string[][] mediaTypes = new string[][] {
                    new string[] {"WM/WMContentID","Audio"},
                    new string[] {"WM/WMCollectionGroupID","Audio"},
                    new string[] {"TrackingID","Playlist"}
                };

                // A query that returns nothing moves on to the next kind, while a query that
                // throws ends the search at once with a 400.
                foreach (string[] mediaType in mediaTypes)
                {
                    query = mediaCollection.createQuery();

                    query.addCondition(mediaType[0], "Equals", Uri.UnescapeDataString(guid));

                    try
                    {
                        // SourceURL values are what PlayMedia takes. Sorting by WM/TrackNumber
                        // ascending keeps an album's tracks in order.
                        tracks = mediaCollection.getStringCollectionByQuery("SourceURL", query, mediaType[1], "WM/TrackNumber", true);
                    }
                    catch (Exception ex)
                    {
                        throw new HttpException(HttpStatusCode.BadRequest, "Query failed using GUID " + Uri.UnescapeDataString(guid) + "<br />" + ex.ToString());
                    }

                    if (tracks.count != 0)
                    {
                        break;
                    }
                }

                // Reached with an empty collection when none of the three kinds matched.
                if ((tracks == null) || (tracks.count == 0))
                {
                    throw new HttpException(HttpStatusCode.BadRequest, "No item with GUID " + Uri.UnescapeDataString(guid));
                }

                // With queue false, the first call passes false so the new media replaces what is
                // playing, and from i = 1 queue becomes true so later tracks are appended. With
                // queue true, every track is appended. Three tracks from /play/ give false, true,
                // true.
                for (int i = 0; i < tracks.count; i++)
                {
                    if (!queue)
                    {
                        queue = i != 0;
                    }
                    mce.PlayMedia(MediaType.Audio, tracks.Item(i), queue);
                }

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
