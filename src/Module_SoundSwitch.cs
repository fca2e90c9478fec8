/*
 * Switches the audio output device by running setaudio_itemn.exe from Webmc.BinDir, passing the
 * device number taken from the last path segment. It reports the binary path, the number and the
 * outcome as JSON.
 */
using System;
using System.Net;
using System.Diagnostics;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter;
using HttpServer;
using HttpServer.Modules;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Drawing.Imaging;


namespace webmc
{
	class Module_SoundSwitch : IModule, IWebmcModule
	{
		public string MYPATH {
			get {return "/soundswitch/";}
		}

		public string USAGE {
			get {return MYPATH + "1|2|...";}
		}

		public ProcessingResult Process(RequestContext context)
		{
			if (!context.Request.Uri.AbsolutePath.StartsWith(MYPATH))
				return ProcessingResult.Continue;

			try {
				JObject jObject = new JObject();

				string deviceArgument = Path.GetFileNameWithoutExtension(context.Request.Uri.AbsolutePath);
				if(deviceArgument.Length < 1)
					throw new HttpException(System.Net.HttpStatusCode.BadRequest, USAGE);

				int deviceNumber;
				try {
					// A non-numeric or overflowing segment makes Int32.Parse throw, which becomes
					// the same BadRequest as an empty one. Accepted values are 0 to 50 inclusive,
					// so "7" runs the tool while "-3" and "51" do not.
					deviceNumber = Int32.Parse(deviceArgument);
				}
				catch {
					throw new HttpException(System.Net.HttpStatusCode.BadRequest, USAGE);
				}
				if(deviceNumber > 50 || deviceNumber < 0)
					throw new HttpException(System.Net.HttpStatusCode.BadRequest, USAGE);

                var swapExe = Path.Combine(Webmc.BinDir, "setaudio_itemn.exe");
                jObject.Add("x-binaryPath", swapExe);
				jObject.Add("x-deviceNumber", deviceNumber.ToString());
                var process = new Process();
                process.StartInfo.FileName = swapExe;
                process.StartInfo.Arguments = deviceNumber.ToString();

                // The call blocks until the tool exits. If Start throws, the exception text is
                // returned under x-exception and the path key is "False", rather than an error
                // reply.
                try
				{
					process.Start();
					process.WaitForExit();
				    jObject.Add(context.Request.Uri.AbsolutePath, true.ToString());
				}
			    catch (Exception ex)
				{
			        jObject.Add("x-exception", ex.ToString());
					jObject.Add(context.Request.Uri.AbsolutePath, false.ToString());
				}
					
				process.Dispose();

				return OutputData.Output(context, jObject);
			}
			catch(HttpException ex) {
				throw ex;
			}
			catch(Exception ex)
			{
				return OutputException.Output(context, ex);
			}
		}
	}
}
