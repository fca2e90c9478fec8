/*
 * Turns an unexpected exception into an HTML error page with status 500, showing the exception's
 * message and stack trace HTML-encoded inside a pre block. It sets the same no-cache headers as
 * OutputData and returns SendResponse, so the request is answered here.
 */
using System;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Net;
using System.Text;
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
    internal class OutputException
    {
        public static ProcessingResult Output(RequestContext context, Exception ex)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("<html>");
            sb.AppendLine("<body>");
            sb.AppendLine("<pre>");
            // Encoding keeps characters from library metadata or file paths in the message from
            // being read as markup.
            sb.AppendLine(WebUtility.HtmlEncode(ex.Message));
            sb.AppendLine("");
            sb.AppendLine(WebUtility.HtmlEncode(ex.StackTrace));
            sb.AppendLine("</pre>");
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");

            byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());

            context.Response.Status = HttpStatusCode.InternalServerError;
            context.Response.ContentType.Value = "text/html";

            // No caching on absolutely anything
            context.Response.Add(new StringHeader("Cache-Control", "no-cache, must-revalidate"));
            context.Response.Add(new StringHeader("Expires", "Mon, 26 Jul 1997 05:00:00 GMT"));

            // The length is taken from the UTF-8 bytes, matching exactly what is written to the
            // body.
            context.Response.ContentLength.Value = bytes.Length;

            context.Response.Body.Write(bytes, 0, bytes.Length);

            return ProcessingResult.SendResponse;
        }
    }
}
