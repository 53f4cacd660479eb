/*
 * Wraps one XNA SoundEffectInstance as a reusable slot in CSoundSystem's channel pool. Play
 * creates a fresh instance from a valid CSound, with volume scaled by the master SFX volume and an
 * offset pitch. Update reapplies that volume each frame and marks the channel Finished once the
 * instance reports Stopped, so the pool can Reset and reuse the slot. SetLooping must come before
 * Play, because Play copies the looping flag into the new instance.
 */
namespace TwoDeeXNA
{
    public class CSoundChannel
    {
        private ESoundChannelState m_eState;
        private CSound m_Sound; // sound data

        private Microsoft.Xna.Framework.Audio.SoundEffectInstance m_Instance;
        private int m_iChannelID; // ID of channel
        private bool m_bLooping; // is looping sound
        /// <summary>
        /// Heartbeat for looping channels: CSoundSystem.Loop sets it and CSoundSystem.Update clears
        /// it. A loop whose flag is still clear at the next Update is stopped.
        /// </summary>
        private bool m_bLoopAlive; // if loop is still alive, if not, stop loop

        private float m_fVol; // volume
        private float m_fPitch; //pitch
        private uint m_uLoopID; // id for a looping sound
        // 0 for a non-looping sound

        public int GetChannel()
        {
            return m_iChannelID;
        }

        public CSound GetSound()
        {
            return m_Sound;
        }

        public bool IsLooping()
        {
            return m_bLooping;
        }

        public ESoundChannelState GetState()
        {
            return m_eState;
        }

        public void SetState(ESoundChannelState eState)
        {
            m_eState = eState;
        }

        public void SetLooping(bool bLoop, uint uLoopID)
        {
            m_bLooping = bLoop;
            m_uLoopID = uLoopID;
        }

        public uint GetLoopID()
        {
            return m_uLoopID;
        }

        public void SetLoopAlive(bool bAlive)
        {
            m_bLoopAlive = bAlive;
        }

        public bool GetLoopAlive()
        {
            return m_bLoopAlive;
        }

        public void Update()
        {
            if (null != m_Instance)
            {
                // update the original volume, multiplied by
                // the global volume
                m_Instance.Volume = CMath.Clamp((m_fVol * CSoundSystem.GetMasterSFXVol()), 0.0f, 1.0f);

                if (m_Instance.State == Microsoft.Xna.Framework.Audio.SoundState.Stopped)
                {
                    // if it's stopped, make it so it will be freed up
                    // in the sound system
                    m_eState = ESoundChannelState.Finished;
                }
            }
        }

        public void Reset(int iChannelID)
        {
            m_eState = ESoundChannelState.Inactive;
            m_bLooping = false;
            m_uLoopID = 0;

            m_fVol = 1.0f;
            m_fPitch = 1.0f;
            m_iChannelID = iChannelID;

            m_Sound = null;

            // Disposing here releases the instance from the last Play. The pool calls Reset at
            // start-up and whenever it finds the channel Finished.
            if (null != m_Instance)
            {
                m_Instance.Dispose();
                m_Instance = null;
            }
        }

        public void Play(CSound pSound, float fVol, float fPitch)
        {
            // check if the sound name exists
            if (null == pSound || !pSound.IsValid())
            {
                return;
            }

            // set the data that we were passed
            m_Sound = pSound;
            m_fVol = fVol;
            m_fPitch = fPitch;
            m_eState = ESoundChannelState.Active;

            m_Instance = pSound.GetData().CreateInstance();

            // Gives the same result as the clamp in Update: volume 0.8 with master 0.5 gives 0.4,
            // and 3.0 with master 1.0 is capped at 1.
            m_Instance.Volume = CMath.Max(0.0f, CMath.Min(m_fVol * CSoundSystem.GetMasterSFXVol(), 1f));
            // Channel pitch 1.0 means normal speed, while the instance pitch runs from -1 to 1
            // with 0 as normal. So 1.5 becomes 0.5, and 2.5 is clamped to 1.
            m_Instance.Pitch = CMath.Clamp((m_fPitch - 1.0f), -1.0f, 1.0f);
            m_Instance.IsLooped = m_bLooping;
            m_Instance.Play();
        }

        public void Stop()
        {
            // Only an Active channel is stopped. It drops to Inactive at once and clears its loop
            // flags, but the instance is only halted, so the next Update sees it Stopped and marks
            // the channel Finished for the pool to Reset.
            if (m_eState == ESoundChannelState.Active)
            {
                m_eState = ESoundChannelState.Inactive;
                m_bLooping = false;
                m_bLoopAlive = false;

                if (null != m_Instance)
                {
                    m_Instance.Stop();
                }
            }
        }

        public void SetVolume(float fVol)
        {
            // update the original volume, multiplied by
            // the global volume
            if (m_eState == ESoundChannelState.Active && m_fVol != fVol)
            {
                m_fVol = fVol;
                if (null != m_Instance)
                {
                    m_Instance.Volume = CMath.Clamp((m_fVol * CSoundSystem.GetMasterSFXVol()), 0.0f, 1.0f);
                }
            }
        }

        public int GetVolume()
        {
            return 1;
        }

        public void SetPitch(float fPitch)
        {
            // Has the same guards as SetVolume; the new pitch goes through the same 1.0-centred
            // offset as Play.
            if (m_eState == ESoundChannelState.Active && m_fPitch != fPitch)
            {
                m_fPitch = fPitch;
                if (null != m_Instance)
                {
                    m_Instance.Pitch = CMath.Clamp((m_fPitch - 1.0f), -1.0f, 1.0f);
                }
            }
        }
    }
}
