/*
 * Catch-all module that answers any request reaching it with a 400 HTML page. The page shows the
 * requested path, the usage line of each registered module, the version fields of the running
 * assembly and several install paths. It writes the response itself with caching disabled and
 * stops further processing.
 */
using System;
using System.Text;
using System.Drawing.Imaging;
using System.Reflection;

using Newtonsoft.Json;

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
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using HttpServer.Logging;

namespace webmc
{
    class Module_MissingPage : IModule
    {
        /// <summary>
        /// Every entry must also implement IWebmcModule. Otherwise the cast below throws, and
        /// OutputException answers the request instead.
        /// </summary>
        private IModule[] m_modules;
        public Module_MissingPage(IModule[] modules) { m_modules = modules; }
        public ProcessingResult Process(RequestContext context)
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine("<html>");
                builder.AppendLine("<body>");
                // The path is HTML-encoded before it is echoed into the page.
                builder.AppendLine("Missing Page: " + WebUtility.HtmlEncode(context.Request.Uri.AbsolutePath));
                builder.AppendLine("<hr>");
                for (int i = 0; i < m_modules.Length; i++)
                {
                    IWebmcModule module = (IWebmcModule)m_modules[i];
                    builder.AppendFormat("{0}<br>", module.USAGE);
                }
                builder.AppendLine("<hr>");
                var info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                // Uses reflection to list every public property of FileVersionInfo as name =
                // value.
                foreach (PropertyInfo prop in info.GetType().GetProperties())
                {
                    builder.AppendFormat("{0} = {1}<br>", prop.Name, prop.GetValue(info, null));
                }
                builder.AppendLine("<hr>");
                builder.AppendFormat("{0}<br>", Webmc.ProgramFilesx86);
                builder.AppendFormat("{0}<br>", Webmc.HtDocsDir);
                builder.AppendFormat("{0}<br>", Webmc.InstallDate.ToLongDateString());
                builder.AppendFormat("{0}<br>", Webmc.BinDir);
                builder.AppendLine("</body>");
                builder.AppendLine("</html>");
                byte[] buffer = Encoding.UTF8.GetBytes(builder.ToString());

                context.Response.Status = System.Net.HttpStatusCode.BadRequest;
                context.Response.ContentType.Value = "text/html";
                context.Response.Add(new StringHeader("Cache-Control", "no-cache, must-revalidate"));
                // An Expires date in the past, together with Cache-Control, keeps clients from
                // caching this page.
                context.Response.Add(new StringHeader("Expires", "Mon, 26 Jul 1997 05:00:00 GMT"));
                // The length comes from the encoded UTF-8 bytes, not from the string length, and
                // is set before the body is written.
                context.Response.ContentLength.Value = buffer.Length;
                context.Response.Body.Write(buffer, 0, buffer.Length); // synchronous

                return ProcessingResult.SendResponse;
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
