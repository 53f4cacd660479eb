/*
 * Owns a fixed pool of CSoundChannel slots plus one music player, all held in static state, so
 * Initialize must run before any other call. Play and Loop take the first Inactive slot and drop
 * the sound silently when none is free. Update, called once per frame, refreshes every channel,
 * returns Finished slots to Inactive through Reset, and stops any looping channel that Loop has
 * not renewed since the previous Update. Master volumes are clamped to 0..1, and channels read the
 * SFX value whenever they set their instance volume.
 */
namespace TwoDeeXNA
{
    public class CSoundSystem
    {
        private static int s_iMaxChannels;
        private static float s_fMasterVolMusic;
        private static float s_fMasterVolSFX;
        private static int s_iMasterVolMusicFixed;
        private static int s_iMasterVolSFXFixed;
        private static CMusicPlayer s_pMusicPlayer;

        private static CSoundChannel[] s_pChannels;

        public static float GetMasterMusicVol()
        {
            return s_fMasterVolMusic;
        }

        public static float GetMasterSFXVol()
        {
            return s_fMasterVolSFX;
        }

        public static CMusicPlayer GetMusicPlayer()
        {
            return s_pMusicPlayer;
        }

        public static void Initialize(Microsoft.Xna.Framework.Content.ContentManager cm , int iMaxChannels)
        {
            s_iMaxChannels = iMaxChannels;

            s_pChannels = new CSoundChannel[s_iMaxChannels];

            for (int i = 0; i < s_pChannels.Length; ++i)
            {
                s_pChannels[i] = new CSoundChannel();
                s_pChannels[i].Reset(i);
            }

            s_pMusicPlayer = new CMusicPlayer();
        }

        public static void Shutdown()
        {
            if (null != s_pMusicPlayer)
            {
                s_pMusicPlayer.Stop();
            }

            s_pMusicPlayer = null;
        }

        public static void Update(float fTimeStep)
        {
            for (int i = 0; i < s_iMaxChannels; i++)
            {
                s_pChannels[i].Update();
                // A Finished slot is Reset with its own index, which disposes its instance and
                // leaves it Inactive for GetFreeChannel.
                if (s_pChannels[i].GetState() == ESoundChannelState.Finished)
                {
                    s_pChannels[i].SetState(ESoundChannelState.Inactive);
                    s_pChannels[i].Reset(i);
                }
                else if (s_pChannels[i].IsLooping() && s_pChannels[i].GetState() == ESoundChannelState.Active)
                {
                    // Worked case: a Loop call this frame leaves alive true, so it is cleared
                    // here. If Loop isn't called before the next Update, the flag is still false
                    // and the channel is stopped.
                    if (!s_pChannels[i].GetLoopAlive())
                    {
                        s_pChannels[i].Stop();
                    }
                    else
                    {
                        s_pChannels[i].SetLoopAlive(false);
                    }
                }
            }

            s_pMusicPlayer.Update(fTimeStep);
        }

        public static void Play(CSound pData, float fVol, float fPitch)
        {
            CSoundChannel pChannel = GetFreeChannel();
            if (null != pChannel)
            {
                // Clears any loop ID left on the slot so that Play creates a non-looping instance.
                pChannel.SetLooping(false, 0);
                pChannel.Play(pData, fVol, fPitch);
            }
        }

        public static void Loop(CSound pData, uint uLoopID, float fVol, float fPitch)
        {
            int i;
            // A running loop with the same ID is refreshed in place rather than started again. Its
            // volume and pitch are updated and its heartbeat renewed.
            for (i = 0; i < s_iMaxChannels; ++i)
            {
                if (s_pChannels[i].GetState() == ESoundChannelState.Active &&
                    s_pChannels[i].IsLooping() &&
                    s_pChannels[i].GetLoopID() == uLoopID)
                {
                    s_pChannels[i].SetVolume(fVol);
                    s_pChannels[i].SetPitch(fPitch);
                    s_pChannels[i].SetLoopAlive(true);
                    
                    return;
                }
            }

            CSoundChannel pChannel = GetFreeChannel();
            if (pChannel != null)
            {
                pChannel.SetLooping(true, uLoopID);
                pChannel.SetLoopAlive(true);
                pChannel.Play(pData, fVol, fPitch);
            }
        }

        // play a music piece
        public static void PlayMusic(string szFileName)
        {
            if (null != s_pMusicPlayer)
            {
                s_pMusicPlayer.Play(szFileName);
            }
        }

        public static void StopMusic()
        {
            if (null != s_pMusicPlayer)
            {
                s_pMusicPlayer.Stop();
            }
        }

        /// <summary>
        /// Linear scan: the lowest-index Inactive slot wins, and null comes back when all slots are
        /// busy.
        /// </summary>
        private static CSoundChannel GetFreeChannel()
        {
            for (int i = 0; i < s_iMaxChannels; ++i)
            {
                if (ESoundChannelState.Inactive == s_pChannels[i].GetState())
                {
                    return s_pChannels[i];
                }
            }

            return null;
        }

        public static void SetMasterMusicVol(float fVol)
        {
            fVol = CMath.Clamp(fVol, 0.0f, 1.0f);
            // Fixed-point copy on a 0..255 scale with truncation: 0.5 gives 127.
            s_iMasterVolMusicFixed = (int)(fVol * 255.0f);
            s_fMasterVolMusic = fVol;

            // Unlike the SFX volume, the new value is pushed straight to the music player, which
            // must therefore exist, so Initialize has to run first.
            s_pMusicPlayer.Volume = s_fMasterVolMusic;
        }

        public static void SetMasterSFXVol(float fVol)
        {
            fVol = CMath.Clamp(fVol, 0.0f, 1.0f);
            s_iMasterVolSFXFixed = (int)(fVol * 255.0f);
            // Playing channels pick this up on their next Update or SetVolume.
            s_fMasterVolSFX = fVol;
        }
    }
}
