/*
 * Sets the Media Center transport's play rate from a rate name in the URL, for example
 * /playrate/play. The name is matched against the PlayRates enum ignoring case, and the enum value
 * is written to MediaTransport.PlayRate. The usage text lists all the names and is built once, in
 * the constructor.
 */
using System;
using System.Linq;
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
        /playrate/PlayRates
    */
    class Module_PlayRate : IModule, IWebmcModule
    {
        public string MYPATH
        {
            get { return "/playrate/"; }
        }
        /// <summary>
        /// Null until the constructor runs. Until then, USAGE returns just MYPATH.
        /// </summary>
        private string _USAGE;
        public string USAGE
        {
            get { return _USAGE == null ? MYPATH : _USAGE; }
            set { _USAGE = value; }
        }

        /// <summary>
        /// These values are the numbers written to PlayRate. The entries after FF3 are numbered
        /// implicitly, so rewind1 is 6, continuing up to slowmotion3 at 11.
        /// </summary>
        public enum PlayRates
        {
                 stop=0,
                 pause=1,
                 play=2,
                 ff1=3,
                 ff2=4,
                 FF3=5,
                 rewind1,
                 rewind2,
                 rewind3,
                 slowmotion1,
                 slowmotion2,
                 slowmotion3,
                 }

        public Module_PlayRate()
        {
            // The first append reads USAGE as MYPATH, so once the trailing bar is trimmed the
            // result is /playrate/stop|pause|...|slowmotion3.
            foreach (string name in Enum.GetNames(typeof(PlayRates)))
            {
                USAGE += name + "|";
            }
            USAGE = USAGE.TrimEnd(new char[] { '|' });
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
                MediaTransport transport = WebmcBackgroundAddIn.Host.MediaTransport;
                // A missing media experience or transport gives a 500 before the rate name is
                // checked at all.
                if (transport == null)
                {
                    throw new HttpException(System.Net.HttpStatusCode.InternalServerError, "No MediaTransport");
                }
                string strPlayRateString = Path.GetFileNameWithoutExtension(context.Request.Uri.AbsolutePath);
                if (strPlayRateString.Length == 0)
                {
                    throw new HttpException(System.Net.HttpStatusCode.BadRequest, USAGE);
                }
                // Finds the enum name ignoring case, so ff3 matches FF3 and yields 5. An unknown
                // name gives a 400 with the usage text.
                string strPlayRateName = Enum.GetNames(typeof(PlayRates)).FirstOrDefault(name => string.Equals(name, strPlayRateString, StringComparison.OrdinalIgnoreCase));
                if (strPlayRateName != null)
                {
                    transport.PlayRate = Convert.ToInt32(Enum.Parse(typeof(PlayRates), strPlayRateName));
                }
                else
                {
                    throw new HttpException(System.Net.HttpStatusCode.BadRequest, USAGE);
                }
                result.Add(context.Request.Uri.AbsolutePath, true.ToString());
                return OutputData.Output(context, result);
            }
            catch (HttpException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                return OutputException.Output(context, e);
            }
        }
    }
}
