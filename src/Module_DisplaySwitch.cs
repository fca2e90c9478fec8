/*
 * Runs the Windows DisplaySwitch tool from the system folder to change the display mode, taking
 * the mode from the last segment of the request path. Only the four modes listed in USAGE are
 * accepted, compared without regard to case; anything else or an empty segment gives a 400. The
 * request waits until the tool exits, then reports the tool path, the argument passed and a
 * success flag as JSON.
 */
using System;
using System.Drawing.Imaging;
using System.Diagnostics;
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

namespace webmc
{
    internal class Module_DisplaySwitch : IModule, IWebmcModule
    {
        //
        // http://webmc_host:40960/displayswitch/ *
        //
        public string MYPATH
        {
            get { return "/displayswitch/"; }
        }

        public string USAGE
        {
            get { return MYPATH + "external|internal|clone|extend"; }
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

                string resource = Path.GetFileNameWithoutExtension(context.Request.Uri.AbsolutePath);

                if (resource.Length == 0)
                {
                    throw new HttpException(HttpStatusCode.BadRequest, USAGE);
                }

                // The cases only accept or reject the mode. The value itself is passed on
                // lowercased, so /displayswitch/Clone.json runs the tool with /clone.
                switch (resource.ToLowerInvariant())
                {
                    case "external":
                        break;
                    case "internal":
                        break;
                    case "clone":
                        break;
                    case "extend":
                        break;
                    default:
                        throw new HttpException(HttpStatusCode.BadRequest, USAGE);
                }
                
                string displayswitch = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "DisplaySwitch.exe");

                jsonObject.Add("x-binaryPath", displayswitch);
                jsonObject.Add("x-param", resource.ToLowerInvariant());

                Process mce_displayswitch = new Process();

                mce_displayswitch.StartInfo.FileName = displayswitch;

                mce_displayswitch.StartInfo.Arguments = "/" + resource.ToLowerInvariant();

                try
                {
                    // WaitForExit holds this request thread until the tool finishes. A start
                    // failure does not produce an error response: the exception text goes under
                    // x-exception, the path flag is set to False, and a normal JSON reply is still
                    // sent.
                    mce_displayswitch.Start();
                    mce_displayswitch.WaitForExit();
                    jsonObject.Add(context.Request.Uri.AbsolutePath, true.ToString());
                }
                catch (Exception ex)
                {
                    jsonObject.Add("x-exception", ex.ToString());
                    jsonObject.Add(context.Request.Uri.AbsolutePath, false.ToString());
                }
                // Reached on both paths, because the catch above absorbs a start failure.
                mce_displayswitch.Dispose();

                // Respond with json
                return OutputData.Output(context, jsonObject);
            }
            catch (HttpException hex)
            {
                // Lets HTTP errors such as the 400 for an unknown mode reach the server with their
                // status code.
                throw hex;
            }
            catch(Exception ex)
            {
                return OutputException.Output(context, ex);
            }
        }
    }
}
