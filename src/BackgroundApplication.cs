/*
 * Wraps a Media Center add-in host and exposes its environment, audio mixer, media experience,
 * metadata and transport to the HTTP modules, along with a Windows Media Player object that is
 * created on first use. Each getter walks down from the host and returns null as soon as a link in
 * that chain is missing, so callers must check for null. The MediaExperience getter does extra
 * work: when it finds no experience, it clears a private flag on the environment by reflection and
 * then reads the property again. Errors from creating the player and from the reflection step
 * surface as HttpException with status 500.
 */
using System;
using System.Drawing.Imaging;
using System.Reflection;

using Newtonsoft.Json;

using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter.Interop;
using WMPLib;
using System.Media;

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
    public class BackgroundApplication : ModelItem
    {
        /// <summary>
        /// Host passed to the constructor. When it is null, every environment-based getter returns
        /// null.
        /// </summary>
        private AddInHost m_current;
        /// <summary>
        /// Created on the first read of Player and reused for the life of this object.
        /// </summary>
        private WindowsMediaPlayer m_player;

		public BackgroundApplication(AddInHost host)
        {
            m_current = host;
		}

        public AddInHost Current
        {
            get { return m_current; }
        }
        public WindowsMediaPlayer Player
        {
            get
            {
                if (m_player == null)
                {
                    try
                    {
                        // Any failure creating the COM player is wrapped, so the HTTP server
                        // answers 500 with the exception text. m_player stays null, so the next
                        // read tries again.
                        m_player = new WindowsMediaPlayerClass();
                    }
                    catch (Exception e)
                    {
                        throw new HttpException(HttpStatusCode.InternalServerError, "WindowsMediaPlayer failed: " + e.ToString());
                    }
                }
                return m_player;
            }
        }
        public ApplicationContext ApplicationContext
        {
            get
            {
                if (Current == null) { return null; }
                return Current.ApplicationContext;
            }
        }
        public MediaCenterEnvironment MediaCenterEnvironment
        {
            get
            {
                if (Current == null) { return null; }
                return Current.MediaCenterEnvironment;
            }
        }
        public void _ResetAddInHostMediaExperienceCache()
        {
            // Win7 field not in MCE 1.0 (massive amounts of trickery required)
            try
            {
                // Reads the field through the static AddInHost.Current, not through the host held
                // in m_current. The twin that uses the held host is
                // _ResetWebmcMediaExperienceCache.
                FieldInfo aFieldInfo = AddInHost.Current.MediaCenterEnvironment.GetType().GetField("_checkedMediaExperience", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (aFieldInfo != null)
                {
                    aFieldInfo.SetValue(AddInHost.Current.MediaCenterEnvironment, false);
                }
                else
                {
                    // The catch below catches this throw too, so a missing field reaches the
                    // caller wrapped a second time, with the "Error setting" message in front.
                    throw new HttpException(HttpStatusCode.InternalServerError, "Warning: cannot find MediaCenterEnvironment._checkedMediaExperience field on Windows 7");
                }
            }
            catch (Exception e)
            {
                throw new HttpException(HttpStatusCode.InternalServerError, "Error setting MediaCenterEnvironment._checkedMediaExperience flag on Windows 7: " + e.ToString());
            }
        }
        public void _ResetWebmcMediaExperienceCache()
        {
            // Win7 field not in MCE 1.0 (massive amounts of trickery required)
            try
            {
                // Same reflection as the method above, but on the host given to the constructor.
                // The MediaExperience getter calls this one.
                FieldInfo aFieldInfo = Current.MediaCenterEnvironment.GetType().GetField("_checkedMediaExperience", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (aFieldInfo != null)
                {
                    aFieldInfo.SetValue(Current.MediaCenterEnvironment, false);
                }
                else
                {
                    throw new HttpException(HttpStatusCode.InternalServerError, "Warning: cannot find MediaCenterEnvironment._checkedMediaExperience field on Windows 7");
                }
            }
            catch (Exception e)
            {
                throw new HttpException(HttpStatusCode.InternalServerError, "Error setting MediaCenterEnvironment._checkedMediaExperience flag on Windows 7: " + e.ToString());
            }
        }

        public AudioMixer AudioMixer
        {
            get
            {
                if (MediaCenterEnvironment == null)
                {
                    return null;
                }
                else
                {
                    return MediaCenterEnvironment.AudioMixer;
                }
            }
        }
        public MediaExperience MediaExperience
        {
            get
            {
                if (MediaCenterEnvironment == null)
                {
                    return null;
                }
                else
                {
                    // Reads the property through Current directly. When it is null, clears the
                    // flag and reads MediaExperience again, and that second read may still return
                    // null.
                    if (Current.MediaCenterEnvironment.MediaExperience == null)
                    {
                        _ResetWebmcMediaExperienceCache();
                    }
                    return MediaCenterEnvironment.MediaExperience;
                }
            }
        }
        public MediaMetadata MediaMetadata
        {
            get
            {
                // Each access to MediaExperience here runs the whole getter above, so a null
                // experience can trigger the reflection reset twice in one call.
                if (MediaExperience == null)
                {
                    return null;
                }
                else
                {
                    return MediaExperience.MediaMetadata;
                }
            }
        }
        public MediaTransport MediaTransport
        {
            get
            {
                // Calls the MediaExperience getter twice, like MediaMetadata does. A null at any
                // level gives null.
                if (MediaExperience == null)
                {
                    return null;
                }
                else
                {
                    return MediaExperience.Transport;
                }
            }
        }
        public void Start()
        {
            // Shows a dialog whose text includes the common application data folder path.
            string strClickedText = "The background application did something. " + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            DialogTest(strClickedText);
        }
        public void DialogTest(string strClickedText)
        {
            int dialogTimeOut = 5; // seconds
            bool inputRequired = false;
            string dialogTitle = Resources.DialogCaption;
            if (Current != null)
            {
                // Shows a dialog with only an Ok button that closes by itself after five seconds.
                // The callback ignores the result, and nothing is shown when no host was given.
                MediaCenterEnvironment.Dialog(strClickedText, dialogTitle, new object[] { DialogButtons.Ok }, dialogTimeOut, inputRequired, null, delegate (DialogResult dialogResult)
                {
                    return;
                });
            }
        }
    }
}
