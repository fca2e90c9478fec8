/*
 * Answers /artwork/<TrackingID> with a JSON object holding album art for the single audio item
 * that has that tracking ID. It looks up the item's file, then tries Folder.jpg and then
 * AlbumArtSmall.jpg in that file's folder. If neither exists, it draws the album title onto a
 * built-in placeholder image and sends that as PNG. The image bytes go into the JSON as a byte
 * array, which Json.NET writes as base64.
 */
using System;
using System.Drawing.Imaging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter.Interop;
using WMPLib;
using System.Media;
using System.Drawing;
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
        /artwork/TrackingID
    */
    class Module_Artwork : IModule, IWebmcModule
    {
        public string MYPATH
        {
            get { return "/artwork/"; }
        }
        public string USAGE
        {
            get { return MYPATH + "TrackingID"; }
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
                IWMPMediaCollection2 collection = (IWMPMediaCollection2)WebmcBackgroundAddIn.Host.Player.mediaCollection;
                // The ID is the last path segment without its extension, URL-decoded afterwards:
                // /artwork/abc%20def.jpg gives abc def. An empty segment gives a 400.
                string strTrackingID = Path.GetFileNameWithoutExtension(context.Request.Uri.AbsolutePath);
                if (strTrackingID.Length == 0)
                {
                    throw new HttpException(System.Net.HttpStatusCode.BadRequest, USAGE);
                }
                IWMPQuery query = collection.createQuery();
                query.addCondition("TrackingID", "Equals", Uri.UnescapeDataString(strTrackingID));
                IWMPStringCollection files;
                try
                {
                    // Collects the SourceURL of each match. Exactly one match is required, and
                    // zero or several matches give a 400.
                    files = collection.getStringCollectionByQuery("SourceURL", query, "Audio", "Artist", true);
                }
                catch (Exception e)
                {
                    throw new HttpException(System.Net.HttpStatusCode.BadRequest, "Query failed using WMContentID " + strTrackingID + "<br />" + e.ToString());
                }
                if (files.count == 0)
                {
                    throw new HttpException(System.Net.HttpStatusCode.BadRequest, "No item with TrackingID " + strTrackingID);
                }
                if (files.count > 1)
                {
                    throw new HttpException(System.Net.HttpStatusCode.BadRequest, "Multiple items with TrackingID " + strTrackingID);
                }
                // Art files are looked for in the same folder as this media file.
                string strDirectory = Path.GetDirectoryName(files.Item(0)); // first one

                bool ok = false;
                byte[] imageBuffer;
                string strFilenameImage = strDirectory + "\\Folder.jpg";
                // Each candidate is tried only if no earlier one loaded. A missing file moves on
                // to the next candidate, but a read error inside _loadImage throws and ends the
                // request without falling back.
                if (!ok)
                    if (File.Exists(strFilenameImage))
                        if (_loadImage(strFilenameImage, out imageBuffer))
                        {
                            ok = true;
                            result.Add("image", imageBuffer);
                        }
                strFilenameImage = strDirectory + "\\AlbumArtSmall.jpg";
                if (!ok)
                    if (File.Exists(strFilenameImage))
                        if (_loadImage(strFilenameImage, out imageBuffer))
                        {
                            ok = true;
                            result.Add("image", imageBuffer);
                        }
                if (!ok)
                {
                    // write album title on image
                    Bitmap image = Resources.album_missing;
                    // Reuses the TrackingID query to get the album title for the placeholder.
                    files = collection.getStringCollectionByQuery("WM/AlbumTitle", query, "Audio", "Artist", true);
                    string album = files.Item(0);
                    using (Graphics graphics = Graphics.FromImage(image))
                    {
                        // The text box starts 10 pixels in from the top-left corner.
                        RectangleF rect = new RectangleF(10, 10, image.Width - 10, image.Height - 10);
                        using (Font font = new Font("Arial", 16))
                        {
                            // The title is drawn in white one pixel down and right, then in black
                            // at the original spot, which gives a shadowed caption.
                            rect.Offset(1, 1);
                            graphics.DrawString(album, font, Brushes.White, rect);
                            rect.Offset(-1, -1);
                            graphics.DrawString(album, font, Brushes.Black, rect);
                        }
                    }
                    MemoryStream imageStream = new MemoryStream();
                    image.Save(imageStream, System.Drawing.Imaging.ImageFormat.Png);
                    image.Dispose();
                    // Rewinds so the whole PNG is read back into the buffer. A read shorter than
                    // the stream length is treated as an error.
                    imageStream.Seek(0, SeekOrigin.Begin);
                    imageBuffer = new byte[imageStream.Length];
                    int size = imageStream.Read(imageBuffer, 0, imageBuffer.Length); // synchronous
                    if (size != imageBuffer.Length)
                    {
                        throw new Exception("short read");
                    }
                    result.Add("image", imageBuffer);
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
        /// <summary>
        /// Reads the whole file into buffer and returns true. Any open or read failure is thrown as
        /// HttpException 400 instead of being returned as false, and once the file is opened it is
        /// closed in every case.
        /// </summary>
        bool _loadImage(string imagePath, out byte[] buffer)
        {
            try
            {
                FileStream imageStream = new FileStream(imagePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                buffer = new byte[imageStream.Length];
                try
                {
                    int size = imageStream.Read(buffer, 0, buffer.Length); // synchronous
                    if (size != buffer.Length)
                    {
                        throw new Exception("short read");
                    }
                }
                catch (Exception e)
                {
                    throw new HttpException(System.Net.HttpStatusCode.BadRequest, "Error reading image file: " + imagePath + "<br />" + e.ToString());
                }
                finally
                {
                    imageStream.Close();
                }
            }
            catch (HttpException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new HttpException(System.Net.HttpStatusCode.BadRequest, "Error opening image file: <br />" + e.ToString());
            }
            return true;
        }
    }
}
