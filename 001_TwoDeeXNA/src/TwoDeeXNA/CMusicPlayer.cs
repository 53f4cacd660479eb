using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace TwoDeeXNA
{
    /// <summary>
    /// Plays one looping CSong at a time from the title container's "Content" folder.
    /// </summary>
    public class CMusicPlayer
    {
        public event EventHandler<EventArgs> PromptGameHasControl;
        public event EventHandler<EventArgs> PlaybackFailed;

        private CSong m_Song;
        private float m_fVolume = 1.0f;

        public float Volume
        {
            get { return m_fVolume; }
            set
            {
                m_fVolume = value;
                if (m_Song != null)
                {
                    m_Song.Instance.Volume = m_fVolume;
                }
            }
        }

        /// <summary>
        /// Replaces the song playing. When the user's own music has the player, the game's music
        /// stays off and PromptGameHasControl is raised instead.
        /// </summary>
        public void Play(string szFileName)
        {
            Stop();

            if (!MediaPlayer.GameHasControl)
            {
                if (PromptGameHasControl != null)
                {
                    PromptGameHasControl(this, EventArgs.Empty);
                }
                return;
            }

            try
            {
                m_Song = new CSong("Content/" + szFileName);
                m_Song.Instance.Volume = m_fVolume;
                m_Song.Instance.Play();
            }
            catch (Exception)
            {
                Fail();
            }
        }

        public void Stop()
        {
            if (m_Song != null)
            {
                m_Song.Close();
                m_Song = null;
            }
        }

        /// <summary>
        /// Keeps two decoded blocks queued ahead of the one playing.
        /// </summary>
        public void Update(float fTimeStep)
        {
            if (m_Song != null && m_Song.Instance.State == SoundState.Playing)
            {
                try
                {
                    for (int i = m_Song.Instance.PendingBufferCount; i < 3; ++i)
                    {
                        m_Song.QueueBuffers();
                    }
                }
                catch (Exception)
                {
                    Fail();
                }
            }
        }

        private void Fail()
        {
            Stop();
            if (PlaybackFailed != null)
            {
                PlaybackFailed(this, EventArgs.Empty);
            }
        }
    }
}
