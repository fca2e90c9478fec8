/*
 * Media Center entry point that runs the setaudio_itemn.exe helper from Webmc.BinDir with the
 * argument "1" and waits for it to exit. Launch marks the host as single-instance when a context
 * is available, then starts the process. A failure to start is not caught here, and Initialize and
 * Uninitialize do nothing.
 */
using System.Web;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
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
    /// Webmc
    /// </summary>
    public class WebmcForegroundAddIn1 : IAddInModule, IAddInEntryPoint
    {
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

            // When BinDir is empty, Path.Combine yields just the file name, which is then resolved
            // as a relative path.
            string setaudio = Path.Combine(Webmc.BinDir, "setaudio_itemn.exe");

            Process process = new Process();

            process.StartInfo.FileName = setaudio;

            process.StartInfo.Arguments = "1";

            process.Start();

            // Launch returns only after the helper exits.
            process.WaitForExit();

            process.Dispose();
        }
    }
}
