/*
 * Writes a JSON result to the HTTP response in a format chosen by the request path's extension;
 * the modules' success paths end here. A .html path or an unknown extension gives the JSON text
 * HTML-encoded inside a pre block. A .json path gives the raw JSON, and a .png path sends the
 * bytes stored under the image key when that key exists. No-cache headers are added by default.
 * The body length is set before the bytes are written, and the result tells the server the
 * response is complete.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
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
    internal class OutputData
    {
        /// <summary>
        /// Convenience overload that always turns on the no-cache headers.
        /// </summary>
        public static ProcessingResult Output(RequestContext context, JToken json)
        {
            return Output(context, json, true);
        }
        public static ProcessingResult Output(RequestContext context, JToken json, bool noCache)
        {

            byte[] bytes = null;

            StringBuilder sb = new StringBuilder();

            // TrimStart drops the dot, so /albums/a.json gives "json"; a path with no extension
            // gives an empty string and falls to the default. The match is case-sensitive, so
            // .JSON is also served as HTML.
            switch (Path.GetExtension(context.Request.Uri.AbsolutePath).TrimStart(new char[] { '.' }))
            {
                case "html":
                    sb.AppendLine("<html>");
                    sb.AppendLine("<body>");
                    sb.AppendLine("<pre>");
                    sb.AppendLine(System.Net.WebUtility.HtmlEncode(json.ToString()));
                    sb.AppendLine("</pre>");
                    sb.AppendLine("</body>");
                    sb.AppendLine("</html>");
                    bytes = Encoding.UTF8.GetBytes(sb.ToString());
                    context.Response.ContentType.Value = "text/html";
                    break;
                case "json":
                    bytes = Encoding.UTF8.GetBytes(json.ToString());
                    context.Response.ContentType.Value = "application/json";
                    break;
                // A .png request whose JSON has no image key does not match this case and gets the
                // HTML default instead.
                case "png" when json["image"] != null:
                    bytes = json.Value<byte[]>("image");
                    context.Response.ContentType.Value = "image/png";
                    break;
                default:
                    sb.AppendLine("<html>");
                    sb.AppendLine("<body>");
                    sb.AppendLine("<pre>");
                    sb.AppendLine(System.Net.WebUtility.HtmlEncode(json.ToString()));
                    sb.AppendLine("</pre>");
                    sb.AppendLine("</body>");
                    sb.AppendLine("</html>");
                    bytes = Encoding.UTF8.GetBytes(sb.ToString());
                    context.Response.ContentType.Value = "text/html";
                    break;
            }

            // The Expires value lies in the past, so together with Cache-Control it makes clients
            // treat the response as already stale.
            if (noCache)
            {
                // No caching on absolutely anything
                context.Response.Add(new StringHeader("Cache-Control", "no-cache, must-revalidate"));
                context.Response.Add(new StringHeader("Expires", "Mon, 26 Jul 1997 05:00:00 GMT"));
            }

            // The length is the byte count of the UTF-8 encoding, which differs from the character
            // count when metadata holds non-ASCII text.
            context.Response.ContentLength.Value = bytes.Length;

            context.Response.Body.Write(bytes, 0, bytes.Length);

            return ProcessingResult.SendResponse;
        }
    }
}
