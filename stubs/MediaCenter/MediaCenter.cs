// Stand-in for Media Center's environment (a host program that can't be had here). It keeps real
// state: what plays and what is queued, the transport's play rate and the mixer's volume. It plays
// and shows nothing; a dialog is reported on the console and answered Ok.
using System;
using System.Collections.Generic;

namespace Microsoft.MediaCenter
{
    public enum MediaType
    {
        Audio
    }

    public enum PlayState
    {
        Undefined,
        Stopped,
        Paused,
        Playing
    }

    public enum DialogButtons
    {
        Ok = 1
    }

    public enum DialogResult
    {
        Ok = 1
    }

    public delegate void DialogClosedCallback(DialogResult result);

    public class MediaMetadata : Dictionary<string, object>
    {
    }

    /// <summary>
    /// PlayRate 0 stops, 1 pauses, 2 and up plays.
    /// </summary>
    public class MediaTransport
    {
        public float PlayRate { get; set; }
        public TimeSpan Position { get; internal set; }
        public float BufferingProgress { get; internal set; }

        public PlayState PlayState
        {
            get { return PlayRate == 0 ? PlayState.Stopped : (PlayRate == 1 ? PlayState.Paused : PlayState.Playing); }
        }
    }

    public class MediaExperience
    {
        public MediaExperience()
        {
            MediaMetadata = new MediaMetadata();
            Transport = new MediaTransport();
        }

        public MediaMetadata MediaMetadata { get; private set; }
        public MediaTransport Transport { get; private set; }
    }

    /// <summary>
    /// Volume runs from 0 to 65535 in 50 steps.
    /// </summary>
    public class AudioMixer
    {
        private const int Steps = 50;
        private int m_step = Steps / 2;

        public int Volume
        {
            get { return (m_step * 65535 + Steps - 1) / Steps; }
        }

        public bool Mute { get; set; }

        public void VolumeUp()
        {
            m_step = Math.Min(Steps, m_step + 1);
        }

        public void VolumeDown()
        {
            m_step = Math.Max(0, m_step - 1);
        }
    }

    public class MediaCenterEnvironment
    {
        private readonly List<object> m_queue = new List<object>();
        private MediaExperience m_playing;
        private MediaExperience m_mediaExperience;
        private bool _checkedMediaExperience;

        public MediaCenterEnvironment()
        {
            AudioMixer = new AudioMixer();
        }

        public AudioMixer AudioMixer { get; private set; }

        /// <summary>
        /// Null until something plays. Looked up once and cached until _checkedMediaExperience is reset.
        /// </summary>
        public MediaExperience MediaExperience
        {
            get
            {
                if (!_checkedMediaExperience)
                {
                    m_mediaExperience = m_playing;
                    _checkedMediaExperience = true;
                }
                return m_mediaExperience;
            }
        }

        /// <summary>
        /// Starts the media in place of the queue, or appends it to the queue (which starts it when
        /// the queue is empty).
        /// </summary>
        public bool PlayMedia(MediaType mediaType, object media, bool addToQueue)
        {
            if (!addToQueue || m_queue.Count == 0)
            {
                string uri = media.ToString();
                m_queue.Clear();
                m_playing = m_playing ?? new MediaExperience();
                m_playing.MediaMetadata.Clear();
                m_playing.MediaMetadata["Title"] = uri.Substring(uri.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
                m_playing.MediaMetadata["Uri"] = uri;
                m_playing.Transport.PlayRate = 2;
                m_playing.Transport.Position = TimeSpan.Zero;
            }
            m_queue.Add(media);
            Console.WriteLine("Media Center queue (" + mediaType + "): " + string.Join(" | ", m_queue));
            return true;
        }

        public void Dialog(string text, string caption, object[] buttons, int timeout, bool isModal, string imagePath, DialogClosedCallback callback)
        {
            Console.WriteLine("Media Center dialog: [" + caption + "] " + text + " [" + string.Join(", ", buttons) + "] timeout " + timeout + " s");
            callback(DialogResult.Ok);
        }
    }
}

namespace Microsoft.MediaCenter.UI
{
    public class ModelItem
    {
    }
}

namespace Microsoft.MediaCenter.Interop
{
    // The add-in imports this namespace and takes no type from it.
    internal static class Namespace
    {
    }
}
