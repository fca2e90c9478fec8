/*
 * Media Center foreground entry point that opens a page session and shows the application's menu.
 * Launch marks the host application as single-instance when a context is available. It then
 * creates a HistoryOrientedPageSession and calls GoToMenu on a ForegroundApplication built from
 * that session and the host. Initialize and Uninitialize do nothing.
 */
using System.Web;
using System.IO.Compression;
using System.Drawing.Imaging;
using System.Collections.Generic;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using HttpServer;
using HttpServer.Rules;
using HttpServer.Resources;
using HttpServer.Modules;
using HttpServer.Helpers;
using HttpServer.Headers;
using WMPLib;


namespace webmc
{
    /// <summary>
    /// Webmc0
    /// </summary>
    public class WebmcForegroundAddIn0 : IAddInModule, IAddInEntryPoint
    {
        /// <summary>
        /// Static, so the session stays referenced after Launch returns.
        /// </summary>
        private static HistoryOrientedPageSession s_session = null;

        public void Initialize(
            Dictionary<string, object> appInfo,
            Dictionary<string, object> entryPointInfo)
        {
        }

        public void Uninitialize()
        {
        }

        public void Launch(AddInHost host)
        {
            if (host != null)
            {
                if (host.ApplicationContext != null)
                {
                    host.ApplicationContext.SingleInstance = true;
                }
            }

            s_session = new HistoryOrientedPageSession();

            ForegroundApplication app = new ForegroundApplication(s_session, host);

            app.GoToMenu();
        }
    }
}
