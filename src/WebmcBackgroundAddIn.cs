/*
 * Media Center background add-in that hosts the HTTP server for all the modules. Launch wraps the
 * host in a static BackgroundApplication, which the modules read through
 * WebmcBackgroundAddIn.Host. It then registers the modules, a file module for the htdocs folder
 * and a fallback page module, starts the server and blocks on a wait handle. Uninitialize signals
 * that handle, which lets Launch stop the server and return.
 */
using System;
using System.Net;
using System.Web;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Threading;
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
    /// Webmc
    /// </summary>
    public class WebmcBackgroundAddIn : IAddInModule, IAddInEntryPoint
    {
        private Server m_httpServer = null;
        /// <summary>
        /// Manual-reset event that keeps Launch blocked; Initialize clears it and Uninitialize sets
        /// it.
        /// </summary>
        private EventWaitHandle m_waitHandle = new ManualResetEvent(false);
        /// <summary>
        /// Set in Launch before any module is constructed, because module constructors and request
        /// handlers read the player through it.
        /// </summary>
        public static BackgroundApplication Host = null;
        private IModule[] m_modules = null;

         public void Initialize(
            Dictionary<string, object> appInfo,
            Dictionary<string, object> entryPointInfo)
        {
            m_waitHandle.Reset();
        }

        public void Uninitialize()
        {
            m_waitHandle.Set();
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

            Host = new BackgroundApplication(host);
            try
            {
                Thread.CurrentThread.Priority = ThreadPriority.Lowest;

                m_httpServer = new Server();
                

                // Listens on every local network interface on a fixed port.
                m_httpServer.Add(HttpServer.HttpListener.Create(IPAddress.Any, 40960));

                // Each module returns Continue for paths outside its own prefix, leaving those
                // requests to the others.
                m_modules = new IModule[] {
                    new Module_MediaMetaData(),
                    new Module_Artwork(),
                    new Module_Albums(),
                    new Module_AlbumTracks(),
                    new Module_Images(),
                    new Module_Play(),
                    new Module_Playlists(),
                    new Module_PlayRate(),
                    new Module_Queue(),
                    new Module_SoundSwitch(),
                    new Module_DisplaySwitch(),
                    new Module_Tracks(),
                    new Module_UnknownAlbums(),
                    new Module_Volume()
                };

                for (int x = 0; x < m_modules.Length; x++)
                {
                    m_httpServer.Add(m_modules[x]);
                }

                ResourceProvider rp = new ResourceProvider();
                // Files under the htdocs folder are served at the /files path.
                rp.Add(new FileResources("/files", Webmc.HtDocsDir));
                m_httpServer.Add(new FileModule(rp, false));
                // Receives the module array and is added after the file module.
                m_httpServer.Add(new Module_MissingPage(m_modules));
                
                m_httpServer.Start(5);

                // Blocks the launch thread until Uninitialize sets the event; only then is the
                // server stopped and Launch allowed to return.
                m_waitHandle.WaitOne();
                m_httpServer.Stop();
            }
            catch (Exception ex)
            {
                // A startup failure is only traced, so the add-in ends without a running server.
                Trace.TraceError(ex.ToString());
            }
        }
    }
}
