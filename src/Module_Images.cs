using System;
using System.Net;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter;
using System.Drawing;
using HttpServer;
using HttpServer.Headers;
using HttpServer.Modules;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Drawing.Imaging;

namespace webmc
{
	class Module_Images : IModule, IWebmcModule
	{
		public string MYPATH {
			get {return "/images/";}
		}

		public string USAGE {
			get {return MYPATH + "imagename";}
		}
		
		public ProcessingResult Process(RequestContext context)
		{
			if (!context.Request.Uri.AbsolutePath.StartsWith(MYPATH))
				return ProcessingResult.Continue;

			try {
				JObject jObject = new JObject();
				MemoryStream ms = new MemoryStream();

				string imageName = Path.GetFileNameWithoutExtension(context.Request.Uri.AbsolutePath);
				if(imageName.Length < 1)
					throw new HttpException(System.Net.HttpStatusCode.BadRequest, USAGE);
				
				// Images come from this assembly's resources, so the install date serves as their
				// modification time. A client copy dated at or after it, to the whole second that an
				// HTTP date carries, gets 304; an older one gets the image.
				var lastModified = context.Request.Headers["If-Modified-Since"] as DateHeader;
				if (lastModified != null) {
					if (lastModified.Value >= Webmc.InstallDate.AddTicks(-(Webmc.InstallDate.Ticks % TimeSpan.TicksPerSecond)))
						context.Response.Status = HttpStatusCode.NotModified;
				}
				
				context.Response.Add(new DateHeader("Last-Modified", Webmc.InstallDate));
				
				byte[] bytes;
				// HEAD and 304 responses skip loading the bitmap.
				if (context.Request.Method != Method.Head && context.Response.Status != HttpStatusCode.NotModified) {
					// An unknown name returns null and gets a 400. A resource that is not a
					// bitmap, such as Button, fails the cast and goes to the general handler.
					Bitmap bitmap = (Bitmap)Resources.ResourceManager.GetObject(imageName);
					if(bitmap == null)
						throw new HttpException(System.Net.HttpStatusCode.BadRequest, "Error loading image: "+imageName);

					bitmap.Save(ms, ImageFormat.Png);
					bitmap.Dispose();
					ms.Seek(0, SeekOrigin.Begin);
					bytes = new byte[ms.Length];
					int read = ms.Read(bytes, 0, bytes.Length);
					if (read != bytes.Length)
						throw new Exception("short read");
				}
				else {
					bytes = new byte[1]; // don't actually load it, just return a non-null byte array
				}

				jObject.Add("image", bytes);
				jObject.Add(context.Request.Uri.AbsolutePath, true.ToString());

				return OutputData.Output(context, jObject, false);
			}
			catch(HttpException ex) {
				throw ex;
			}
			catch(Exception ex) {
				return OutputException.Output(context, ex);
			}
		}
	}
}
