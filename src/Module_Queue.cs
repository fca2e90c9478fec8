/*
 * Handles /queue/ requests by passing them to PlayQueue.Process with queue set to true, so every
 * matching track is appended to what is already playing, the first one included. Paths outside
 * MYPATH are left to other modules.
 */
using System;
using System.Drawing.Imaging;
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
    internal class Module_Queue : IModule, IWebmcModule
    {
        //
        // http://webmc_host:40960/queue/ *
        //

        public string MYPATH
        {
            get { return "/queue/"; }
        }

        public string USAGE
        {
            // Same identifier kinds as the play module, tried by PlayQueue in this order.
            get { return MYPATH + "WMContentID|WMCollectionGroupID|TrackingID"; }
        }

        public ProcessingResult Process(RequestContext context)
        {
            if (!context.Request.Uri.AbsolutePath.StartsWith(MYPATH))
            {
                return ProcessingResult.Continue;
            }


            return PlayQueue.Process(context, true, MYPATH, USAGE);
        }
    }
}
