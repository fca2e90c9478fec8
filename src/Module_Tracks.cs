/*
 * Returns the tracks behind an identifier as a JSON array, looking the identifier up in the
 * Windows Media Player library. Atom indices for a fixed set of attribute names are resolved once
 * at construction and reused for every track of every request. Process tries four query kinds in
 * turn and stops at the first that yields any items.
 */
using System;
using System.Net;
using System.Collections.Generic;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter;
using HttpServer;
using HttpServer.Modules;
using Newtonsoft.Json.Linq;
using System.IO;
using WMPLib;

namespace webmc
{
	class Module_Tracks : IModule, IWebmcModule
	{
		public string MYPATH {
			get {return "/tracks/";}
		}

		public string USAGE {
			get {return MYPATH + "WMContentID|WMCollectionGroupID|TrackingID";}
		}

		/// <summary>
		/// Maps each attribute name to its atom index from getMediaAtom, and the names become the
		/// keys of each track object.
		/// </summary>
		private Dictionary<string, int> m_trackMediaAtoms = new Dictionary<string, int>();

		/// <summary>
		/// Reads WebmcBackgroundAddIn.Host.Player.mediaCollection when the module is built, so the
		/// player must already be reachable at that point.
		/// </summary>
		public Module_Tracks()
		{
			var wmpmc = (IWMPMediaCollection2)WebmcBackgroundAddIn.Host.Player.mediaCollection;
			string[] wmAtoms = {
				"Title",
				"TrackingID",
				"WM/AlbumArtist",
				"WM/AlbumTitle",
				"WM/Genre",
				"WM/WMCollectionID",
				"WM/WMCollectionGroupID",
				"WM/WMContentID",
				"WM/TrackNumber"
			};
			foreach(var atom in wmAtoms)
			{
				m_trackMediaAtoms.Add(atom, wmpmc.getMediaAtom(atom));
			}
		}

		public ProcessingResult Process(RequestContext context)
		{
			if (!context.Request.Uri.AbsolutePath.StartsWith(MYPATH))
				return ProcessingResult.Continue;

			try {
				JObject jObject = new JObject();
				JArray jArray = new JArray();

				IWMPMediaCollection2 mc = (IWMPMediaCollection2)WebmcBackgroundAddIn.Host.Player.mediaCollection;
				var playlistCollection = WebmcBackgroundAddIn.Host.Player.playlistCollection;
				IWMPPlaylist media = null;

				string guid = Path.GetFileNameWithoutExtension(context.Request.Uri.AbsolutePath);
				if(guid.Length < 1)
					throw new HttpException(System.Net.HttpStatusCode.BadRequest, USAGE);
				if(mc == null)
					throw new HttpException(System.Net.HttpStatusCode.InternalServerError, "No mediaCollection");
				if(playlistCollection == null)
					throw new HttpException(System.Net.HttpStatusCode.InternalServerError, "No playlistCollection");

				// Lookup order is content ID, collection group ID, then tracking ID among audio
				// items, each sorted ascending by track number, and last tracking ID among
				// playlists. A later kind runs only if the earlier one returned no items.
				var mediaTypes = new string[][]{
					new string[]{"WM/WMContentID", "Audio"},
					new string[]{"WM/WMCollectionGroupID", "Audio"},
					new string[]{"TrackingID", "Audio"},
					new string[]{"TrackingID", "Playlist"}};
				foreach(var mediaType in mediaTypes)
				{
					try
					{
						if(mediaType[1] == "Audio")
						{
							var query = mc.createQuery();
							query.addCondition(mediaType[0], "Equals", Uri.UnescapeDataString(guid));
							media = mc.getPlaylistByQuery(query, mediaType[1], "WM/TrackNumber", true);
						}
						else if(mediaType[1] == "Playlist")
						{
							var query = mc.createQuery();
							query.addCondition(mediaType[0], "Equals", Uri.UnescapeDataString(guid));
							var playlistResults = mc.getPlaylistByQuery(query, mediaType[1], "Title", true);
							var playlistItem = playlistResults.get_Item(0);
							media = playlistCollection.getByName(playlistItem.name).Item(0);

						}
					}
					catch(Exception ex)
					{
						// Any failure in a query ends the request with BadRequest, carrying the
						// unescaped GUID and the exception text.
						throw new HttpException(System.Net.HttpStatusCode.BadRequest, "Query failed using GUID "+Uri.UnescapeDataString(guid)+"<br />"+ex.ToString());
					}
					if(media.count > 0)
						break;
				}

				if(media==null || media.count < 1)
				{
					throw new HttpException(System.Net.HttpStatusCode.BadRequest, "No item with GUID "+Uri.UnescapeDataString(guid));
				}
				else
				{
					// Each track becomes an object with one property per atom, holding
					// getItemInfoByAtom's string for that track.
					for(int ii=0; ii<media.count; ii++)
					{
						var track = media.get_Item(ii);
						JObject trackObject = new JObject();
						foreach(var mediaAtom in m_trackMediaAtoms)
						{
							trackObject.Add(mediaAtom.Key, track.getItemInfoByAtom(mediaAtom.Value));
						}
						jArray.Add(trackObject);
					}
					jObject.Add("tracksArray", jArray);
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
