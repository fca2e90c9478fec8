/*
 * Answers a request for /mediametadata with a JSON report on the Media Center player. It first
 * records, as x-yes-/x-no- keys with empty values, which objects exist along two host chains, and
 * tries a cache reset once on each chain when its media experience is missing. It then adds the
 * play state and, when both metadata and transport are present, the transport figures and every
 * metadata pair. HttpException passes out to the caller, while any other exception becomes the
 * reply through OutputException.Output.
 */
using System;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter;
using HttpServer;
using HttpServer.Modules;
using Newtonsoft.Json.Linq;
using System.IO;

namespace webmc
{
	class Module_MediaMetaData : IModule, IWebmcModule
	{
		public string MYPATH {
			get {return "/mediametadata";}
		}

		public string USAGE {
			get {return MYPATH;}
		}

		public ProcessingResult Process(RequestContext context)
		{
			if (!context.Request.Uri.AbsolutePath.StartsWith(MYPATH))
				return ProcessingResult.Continue;
			// Only the exact name is served. For /mediametadata or /mediametadata.json the file
			// name is "mediametadata", a suffix of MYPATH. /mediametadata/foo yields "foo" and
			// /mediametadataX yields "mediametadataX", so both fall through to later modules.
			if (!MYPATH.EndsWith(Path.GetFileNameWithoutExtension(context.Request.Uri.AbsolutePath)))
				return ProcessingResult.Continue;

			try {
				var jObject = new JObject();

				// These two reads are the values reported below, and they are taken before either
				// cache reset in the diagnostic block.
				var mediaMetadata = WebmcBackgroundAddIn.Host.MediaMetadata;
				var mediaTransport = WebmcBackgroundAddIn.Host.MediaTransport;

				if(WebmcBackgroundAddIn.Host.Current == null)
					jObject.Add("x-no-WebmcBackgroundAddIn.Host.Current", "");
				else
				{
					jObject.Add("x-yes-WebmcBackgroundAddIn.Host.Current", "");
					if(WebmcBackgroundAddIn.Host.MediaCenterEnvironment == null)
						jObject.Add("x-no-WebmcBackgroundAddIn.Host.MediaCenterEnvironment", "");
					else
					{
						jObject.Add("x-yes-WebmcBackgroundAddIn.Host.MediaCenterEnvironment", "");
						// The -1 key marks the first miss, and the check is repeated after the
						// reset so the -2 key shows whether the reset produced a media experience.
						if(WebmcBackgroundAddIn.Host.MediaExperience == null)
						{
							jObject.Add("x-no-WebmcBackgroundAddIn.Host.MediaExperience-1", "");
							jObject.Add("x-Attempting _ResetWebmcMediaExperienceCache", "");
							WebmcBackgroundAddIn.Host._ResetWebmcMediaExperienceCache();
						}
						if(WebmcBackgroundAddIn.Host.MediaExperience == null)
							jObject.Add("x-no-WebmcBackgroundAddIn.Host.MediaExperience-2", "");
						else
						{
							jObject.Add("x-yes-WebmcBackgroundAddIn.Host.MediaExperience", "");
							if(WebmcBackgroundAddIn.Host.MediaMetadata == null)
								jObject.Add("x-no-WebmcBackgroundAddIn.Host.MediaMetadata", "");
							else
								jObject.Add("x-yes-WebmcBackgroundAddIn.Host.MediaMetadata", "");
						}
					}
				}
				if(AddInHost.Current == null)
					jObject.Add("x-no-Microsoft.MediaCenter.Hosting.AddInHost.Current", "");
				else
				{
					jObject.Add("x-yes-Microsoft.MediaCenter.Hosting.AddInHost.Current", "");
					if(AddInHost.Current.MediaCenterEnvironment == null)
						jObject.Add("x-no-Microsoft.MediaCenter.Hosting.AddInHost.Current.MediaCenterEnvironment", "");
					else
					{
						jObject.Add("x-yes-Microsoft.MediaCenter.Hosting.AddInHost.Current.MediaCenterEnvironment", "");
						// Same probe, reset, probe order as above, here on the AddInHost chain.
						if(AddInHost.Current.MediaCenterEnvironment.MediaExperience == null)
						{
							jObject.Add("x-no-Microsoft.MediaCenter.Hosting.AddInHost.Current.MediaCenterEnvironment.MediaExperience-1", "");
							jObject.Add("x-Attempting _ResetAddInHostMediaExperienceCache", "");
							WebmcBackgroundAddIn.Host._ResetAddInHostMediaExperienceCache();
						}
						if(AddInHost.Current.MediaCenterEnvironment.MediaExperience == null)
							jObject.Add("x-no-Microsoft.MediaCenter.Hosting.AddInHost.Current.MediaCenterEnvironment.MediaExperience-2", "");
						else
						{
							jObject.Add("x-yes-Microsoft.MediaCenter.Hosting.AddInHost.Current.MediaCenterEnvironment.MediaExperience", "");
							if(AddInHost.Current.MediaCenterEnvironment.MediaExperience.MediaMetadata == null)
								jObject.Add("x-no-Microsoft.MediaCenter.Hosting.AddInHost.Current.MediaCenterEnvironment.MediaExperience.MediaMetadata", "");
							else
								jObject.Add("x-yes-Microsoft.MediaCenter.Hosting.AddInHost.Current.MediaCenterEnvironment.MediaExperience.MediaMetadata", "");
						}
					}
				}

				// Without metadata or without a transport, the reply still carries PlayState set
				// to Undefined, next to a key naming what was missing.
				if(mediaMetadata == null)
				{
					jObject.Add("x-no-MediaMetadata", "");
					jObject.Add("PlayState", PlayState.Undefined.ToString());
				}
				else if(mediaTransport == null)
				{
					jObject.Add("x-no-MediaTransport", "");
					jObject.Add("PlayState", PlayState.Undefined.ToString());
				}
				else
				{
					jObject.Add("PlayState", mediaTransport.PlayState.ToString());
					jObject.Add("Buffering", mediaTransport.BufferingProgress.ToString());
					jObject.Add("PlayRate", mediaTransport.PlayRate.ToString());
					jObject.Add("Position", mediaTransport.Position.ToString());
					// JObject.Add throws on a name already present, so a metadata key equal to one
					// added above would end in OutputException instead of a normal reply.
					foreach(var mediaMetadataPair in mediaMetadata)
					{
						if(mediaMetadataPair.Key == "TrackDuration")
						{
							// TrackDuration is treated as seconds and shown as hh:mm:ss with the
							// fraction dropped: 3725.9 gives 1 hour, 2 minutes and 5 seconds, so
							// "01:02:05".
							double totalSeconds = Convert.ToDouble(mediaMetadataPair.Value.ToString());
							double hours = Math.Floor(totalSeconds / 3600);
							double minutes = Math.Floor((totalSeconds - (hours * 3600))/60.0);
							double seconds = Math.Floor(totalSeconds - (hours * 3600) - (minutes * 60));
							jObject.Add(mediaMetadataPair.Key, string.Format("{0:D2}:{1:D2}:{2:D2}", Convert.ToInt32(hours), Convert.ToInt32(minutes), Convert.ToInt32(seconds)));
						}
						else
							jObject.Add(mediaMetadataPair.Key, mediaMetadataPair.Value.ToString());
					}
				}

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
