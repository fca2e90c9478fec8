/*
 * Changes the Media Center volume from the last path segment. Up and Down step once, Mute and
 * Unmute set the mute flag, and a number from 0 to 50 steps toward that level. The reply reports
 * the mixer's Volume afterwards.
 */
using System;
using System.Net;
using Microsoft.MediaCenter.Hosting;
using HttpServer;
using HttpServer.Modules;
using Newtonsoft.Json.Linq;
using System.IO;

namespace webmc
{
	class Module_Volume : IModule, IWebmcModule
	{
		public string MYPATH {
			get {return "/volume/";}
		}

		public string USAGE {
			get {return MYPATH + "Up|Down|Mute|Unmute|(0:50)";}
		}

		public ProcessingResult Process(RequestContext context)
		{
			if (!context.Request.Uri.AbsolutePath.StartsWith(MYPATH))
				return ProcessingResult.Continue;

			try {
				JObject jObject = new JObject();

				var audioMixer = WebmcBackgroundAddIn.Host.AudioMixer;
				if(audioMixer == null)
					throw new HttpException(System.Net.HttpStatusCode.InternalServerError, "No AudioMixer");

				string volArgument = Path.GetFileNameWithoutExtension(context.Request.Uri.AbsolutePath);
				if(volArgument.Length < 1)
					throw new HttpException(System.Net.HttpStatusCode.BadRequest, USAGE);

				// Keywords are compared ignoring case in the invariant culture, so "up" and
				// "UNMUTE" match, and anything else is parsed as a level.
				if(volArgument.Equals("Up", StringComparison.InvariantCultureIgnoreCase))
				{
					audioMixer.VolumeUp();
				}
				else if(volArgument.Equals("Down", StringComparison.InvariantCultureIgnoreCase))
				{
					audioMixer.VolumeDown();
				}
				else if(volArgument.Equals("Mute", StringComparison.InvariantCultureIgnoreCase))
				{
					audioMixer.Mute = true;
				}
				else if(volArgument.Equals("UnMute", StringComparison.InvariantCultureIgnoreCase))
				{
					audioMixer.Mute = false;
				}
				else
				{
					int setLevel;
					try {
						setLevel = Int32.Parse(volArgument);
					}
					catch {
						throw new HttpException(System.Net.HttpStatusCode.BadRequest, USAGE);
					}
					if(setLevel > 50 || setLevel < 0)
						throw new HttpException(System.Net.HttpStatusCode.BadRequest, USAGE);

					// The current level is Volume divided by 1310.7, truncated, and only one of
					// the two loops runs. At Volume 32768 the level is 25, so a target of 30 calls
					// VolumeUp five times and a target of 20 calls VolumeDown five times.
					int currentLevel = (int)(audioMixer.Volume / 1310.7);
					for(int i=currentLevel; i > setLevel; i--)
					{
						audioMixer.VolumeDown();
					}
					for(int i=currentLevel; i < setLevel; i++)
					{
						audioMixer.VolumeUp();
					}
				}

				// volumeLevel is the raw Volume, not the 0 to 50 level used above.
				jObject.Add("volumeLevel", audioMixer.Volume.ToString());
				jObject.Add(context.Request.Uri.AbsolutePath, true.ToString());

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
