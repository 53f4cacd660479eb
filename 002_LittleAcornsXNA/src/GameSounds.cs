using System;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
	//struct definition for how to describe a sound
	struct SGameSoundDef
	{
		public string	szFileName;
		public float	fVolume;
		public float	fVolRandom;
		public float	fPitch;
		public float	fPitchRandom;
		public float	fFallOffDist;
		/// <summary>
		/// fVolRandom and fPitchRandom are spreads, not offsets. fFallOffDist is in tiles, scaled
		/// by 64 in the positional Play, and 0 turns falloff off.
		/// </summary>
		public SGameSoundDef( string fileName, float volume, float volRandom, float pitch, float pitchRandom, float fallOffDist )
		{ 
			szFileName=fileName; fVolume = volume; fVolRandom = volRandom; fPitch = pitch; fPitchRandom = pitchRandom; fFallOffDist = fallOffDist; 
		}
	};

	// Class to handle all interfacing with the sound system
	class CGameSounds
	{
        private static float g_fMusicVolumeLimit = 1.0f;

        private static float g_fSFXVolumeLimit = 1.0f;

        ///////////////////////////////////
        // Game's main sound table
        ///////////////////////////////////
        private static SGameSoundDef[] g_aGameSoundDefs = 
		{ 
			new SGameSoundDef("audio\\acorn",		1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//AcornPop - 80
			new SGameSoundDef("audio\\fruit",		1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//FruitPop
			new SGameSoundDef("audio\\jump",			1.0f,	0.0f,	1.0f,	0.3f,	0.0f ),		//Jump
			new SGameSoundDef("audio\\grapple",		1.0f,	0.0f,	1.0f,	0.2f,	0.0f ),		//Grapple
			new SGameSoundDef("audio\\land",			0.4f,	0.2f,	1.0f,	0.2f,	0.0f ),		//Land
			new SGameSoundDef("audio\\select",		1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//MenuSelect
			new SGameSoundDef("audio\\blip",			1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//MenuBlip
			new SGameSoundDef("audio\\ouch",			1.0f,	0.0f,	1.0f,	0.2f,	0.0f ),		//Hurt - 45
			new SGameSoundDef("audio\\wobble",		1.0f,	0.0f,	1.0f,	0.3f,	0.0f ),		//Waddle
			new SGameSoundDef("audio\\enemypop",		1.0f,	0.0f,	1.0f,	0.0f,	12.0f ),	//EnemySpawn
			new SGameSoundDef("audio\\exitopen",		1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//ExitOpen
			new SGameSoundDef("audio\\exitshut",		0.45f,	0.0f,	1.0f,	0.0f,	0.0f ),		//ExitShut
			new SGameSoundDef("audio\\levelcompleted",1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//LevelCompleted
			new SGameSoundDef("audio\\kerching",		1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//KerChing
			new SGameSoundDef("audio\\tick",			1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//TimerTick
			new SGameSoundDef("audio\\tock",			1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//TimerTock
			new SGameSoundDef("audio\\timewarning",	1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//TimeWarning
			new SGameSoundDef("audio\\alarm",		1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//Alarm
			new SGameSoundDef("audio\\addtime",		1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//AddTime
			new SGameSoundDef("audio\\powerup",		1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//PowerUp
			new SGameSoundDef("audio\\powerdown",	1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//PowerDown
			new SGameSoundDef("audio\\congratsacorns",1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//CongratsAcorns
			new SGameSoundDef("audio\\congratsfruit",1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//CongratsFruit
			new SGameSoundDef("audio\\congratstime",	1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//CongratsTime
			new SGameSoundDef("audio\\failurescreen",1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//FailureScreen
			new SGameSoundDef("audio\\splash",		1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//Splash
			new SGameSoundDef("audio\\smallsplash",	1.0f,	0.2f,	1.0f,	0.3f,	15.0f ),	//SmallSplash
			new SGameSoundDef("audio\\peashooter",	1.0f,	0.0f,	1.0f,	0.1f,	15.0f ),	//Peashooter
			new SGameSoundDef("audio\\bee",			0.7f,	0.0f,	1.0f,	0.0f,	0.0f ),		//Bee - 60
			new SGameSoundDef("audio\\babyget",		1.0f,	0.2f,	1.0f,	0.15f,	0.0f ),		//Baby get
			new SGameSoundDef("audio\\achievement",	1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),		//Achievement
			new SGameSoundDef("audio\\eggthrow",		1.0f,	0.0f,	1.0f,	0.1f,	15.0f),		//EggThrow
			new SGameSoundDef("audio\\projectilesplat",1.0f,	0.0f,	1.0f,	0.3f,	8.0f ),		//ProjectileSplat
			new SGameSoundDef("audio\\destructableblock",1.0f,0.2f,	1.0f,	0.2f,	10.0f),		//DestructableBlock
			new SGameSoundDef("audio\\toggleblock",	1.0f,	0.0f,	1.0f,	0.0f,	8.0f ),		//ToggleBlock
			new SGameSoundDef("audio\\progtreescoreinc",	1.0f,	0.0f,	1.0f,	0.0f,	0.0f ),	//Prog tree score increase
			new SGameSoundDef("audio\\batflap",		0.7f,	0.0f,	1.0f,	0.0f,	8.0f ),		//Bat flap - 59
			new SGameSoundDef("audio\\bird",			1.0f,	0.0f,	1.0f,	0.2f,	15.0f ),	//Bird
			new SGameSoundDef("audio\\spiderdrop",	1.0f,	0.0f,	1.0f,	0.2f,	10.0f ),	//ItemDrop
			new SGameSoundDef("audio\\spiderbounce",	1.0f,	0.0f,	1.0f,	0.2f,	10.0f ),	//ScorpionBounce
		};

        /// <summary>
        /// Null until Initialize runs, so any Play or Loop call before that throws.
        /// </summary>
        private static CSound[] s_apGameSounds = null;
        private static string s_szCurrentMusicFileName = null;

        private static float s_fSFXVolume = 0.0f;
        private static float s_fMusicVolume = 0.0f;
        private static float s_fMusicFade = 0.0f;
        private static float s_fMusicDuck = 0.0f;
        private static float s_fMusicDuckTimer = 0.0f;
        private static float s_fMusicDuckTarget = 0.0f;

        // Init the sound system
        public static void Initialize()
        {
            // Init sounds
            s_apGameSounds = new CSound[(int)EGameSound.Count];
            // Every enum entry needs a table row or this loop reads past the end of
            // g_aGameSoundDefs.
            for (int s = 0; s < (int)EGameSound.Count; s++)
            {
                s_apGameSounds[s] = CSound.LoadWAV(EAssetGroup.SFX, g_aGameSoundDefs[s].szFileName);
            }

            CBase.GetDeviceType();
        }

        public static void Shutdown()
        {
            // Going through PlayMusic("") stops the music and clears the current file name.
            PlayMusic("");
        }

            // Move music/ambience up/down when stuff (cut scene/achievement) 
            // is happening else (note the function takes the duration and automatically winds back up)
            public static void Update(float fTimeStep)
        {
            // Music duck (comes back much faster than it goes down)
            const float fDuckFadeTimeDown = 1.0f;	// Time to reach full ducked volume
            const float fDuckFadeTimeUp = 0.75f;	// Time to reach full original volume

            // Holds the duck value from before this step, so the volume is only pushed when it
            // actually moved.
            float fDuckDelta = s_fMusicDuck;

            if (s_fMusicDuckTimer > 0.0f)
            {
                // Do duck timeing
                s_fMusicDuckTimer -= fTimeStep;

                // The duck reaches 1 after 1/fDuckFadeTimeDown seconds. The constant is a rate per
                // second, so a larger value means a faster duck.
                s_fMusicDuck = CMath.Min(1.0f, s_fMusicDuck + fTimeStep * fDuckFadeTimeDown);
            }
            else
            {
                // Fade music 'up' back to normal
                s_fMusicDuck = CMath.Max(0.0f, s_fMusicDuck - fTimeStep * fDuckFadeTimeUp);

                // Needed to reset after fade
                if (s_fMusicDuck <= 0.0f)
                {
                    // Putting the target back to 1 means a finished duck lerps to full volume,
                    // even if a later call leaves the duck amount nonzero.
                    s_fMusicDuckTarget = 1.0f;
                }
            }

            // If duck has changed volume, update volume
            if (s_fMusicDuck != fDuckDelta)
            {
                UpdateMusicVolume();
            }
        }

        // Play a predefined game sound at a specifice volume and pitch modifier
        public static void Play(EGameSound eSound, float fVol = 1.0f, float fPitch = 1.0f)
        {
            // A sound whose load returned null is silently skipped.
            if (s_apGameSounds[(int)eSound] != null)
            {
                float fSoundVol = g_aGameSoundDefs[(int)eSound].fVolume;
                float fSoundPitch = g_aGameSoundDefs[(int)eSound].fPitch;
                float fFallOffDist = g_aGameSoundDefs[(int)eSound].fFallOffDist;
                float fRandomVolume = g_aGameSoundDefs[(int)eSound].fVolRandom;
                float fRandomPitch = g_aGameSoundDefs[(int)eSound].fPitchRandom;

                // Randomise the volume
                if (fRandomVolume > 0.0f)
                {
                    // The volume only ever drops. With fVolRandom 0.2 the factor falls between 0.8
                    // and 1.0, so Land's 0.4 plays at 0.32 to 0.4.
                    fSoundVol *= (1.0f - (fRandomVolume * CMath.RandomFloat()));
                }

                // Random pitch is -X to X not 0 to X
                float fRandomPitchOffset = 0.0f;
                if (fRandomPitch > 0.0f)
                {
                    // The offset is centred on zero with total width fPitchRandom, not plus or
                    // minus fPitchRandom. A spread of 0.3 gives pitch 0.85 to 1.15.
                    fRandomPitchOffset = CMath.RandomFloat() * fRandomPitch - (fRandomPitch * 0.5f);
                }

                // Pass on to core sound system to play
                CSoundSystem.Play(s_apGameSounds[(int)eSound], fVol * fSoundVol, (fPitch * fSoundPitch) + fRandomPitchOffset);
            }
        }

        // Play a predefined game sound at a specifice volume and pitch modifier(position dependent)
        public static void Play(EGameSound eSound, float fVol, float fPitch, SVector2D vPos)
        {
            if (s_apGameSounds[(int)eSound] != null)
            {
                // Need all the sound data
                float fSoundVol = g_aGameSoundDefs[(int)eSound].fVolume;
                float fSoundPitch = g_aGameSoundDefs[(int)eSound].fPitch;
                // 64 units per falloff unit. EnemySpawn's 12 hears up to 768 units away.
                float fFallOffDist = g_aGameSoundDefs[(int)eSound].fFallOffDist * 64.0f;

                // Modify volume due to sound falloff
                if (fFallOffDist > 0.0f)
                {
                    SVector2D vPlayerPos = CGame.GetInstance().GetPlayerPosition();
                    SVector2D vSecondPlayerPos = CGame.GetInstance().GetSecondPlayerPosition();
                    SVector2D vPosDelta;

                    vPosDelta = vPlayerPos - vPos;
                    float fDistFromPlayer = vPosDelta.Magnitude();

                    vPosDelta = vSecondPlayerPos - vPos;
                    float fDistFromSecondPlayer = vPosDelta.Magnitude();
                    
                    // Only the first player in range sets the scale, even when the second player
                    // is closer. At 384 units with a 768 falloff the scale is 0.5.
                    if (fDistFromPlayer <= fFallOffDist)
                    {
                        float fScale = (fFallOffDist - fDistFromPlayer) / fFallOffDist;
                        fSoundVol *= fScale;
                    }
                    else if (fDistFromSecondPlayer <= fFallOffDist)
                    {
                        float fScale = (fFallOffDist - fDistFromSecondPlayer) / fFallOffDist;
                        fSoundVol *= fScale;
                    } 
                    else
                    {
                        // Out of range of both players, so nothing is played at all.
                        return;
                    }
                }

                // Randomise the volume or pitch
                float fRandomVolume = g_aGameSoundDefs[(int)eSound].fVolRandom;
                float fRandomPitch = g_aGameSoundDefs[(int)eSound].fPitchRandom;
                if (fRandomVolume > 0.0f)
                {
                    fSoundVol *= (1.0f - (fRandomVolume * CMath.RandomFloat()));
                }

                // Random pitch is -X to X not 0 to X
                float fRandomPitchOffset = 0.0f;
                if (fRandomPitch > 0.0f)
                {
                    fRandomPitchOffset = CMath.RandomFloat() * fRandomPitch - (fRandomPitch * 0.5f);
                }

                // Pass on to core sound system to play
                CSoundSystem.Play(s_apGameSounds[(int)eSound], fVol * fSoundVol, (fPitch * fSoundPitch) + fRandomPitchOffset);
            }
        }

        /// <summary>
        /// There is no null check here, unlike Play, so this is passed straight on to
        /// CSoundSystem.Loop.
        /// </summary>
        public static void Loop(EGameSound eSound, uint uLoopID, float fVol, float fPitch)
        {
            float fSoundVol = g_aGameSoundDefs[(int)eSound].fVolume;
            float fSoundPitch = g_aGameSoundDefs[(int)eSound].fPitch;

            // Pass on to core sound system to loop
            CSoundSystem.Loop(s_apGameSounds[(int)eSound], uLoopID, fVol * fSoundVol, fPitch * fSoundPitch);
        }

		public static void PlayMusic( string strFileName )
        {
            // This is always false, so the restart branch below never runs.
            bool s_bForceOggRestartWorkAroundWPCP268 = false;
            // Volume is refreshed even when the track is unchanged and the method returns early.
            UpdateMusicVolume();

            // Check for change of ambience only
            if (String.Compare(strFileName, s_szCurrentMusicFileName) == 0 && s_bForceOggRestartWorkAroundWPCP268 == false)
            {
                return;
            }

			if(s_bForceOggRestartWorkAroundWPCP268)
			{
				s_szCurrentMusicFileName = "";
				CSoundSystem.StopMusic();
			}
			else
			{
				// The name is recorded before the play call, so asking again for the same track
				// does not restart it.
				s_szCurrentMusicFileName = String.Copy(strFileName);
            
				// Check for no ambience
				if (String.Compare(strFileName,"") != 0)
				{
					CSoundSystem.PlayMusic(strFileName);
				}
				else
				{
					// An empty name means no music. The stored name becomes "" so a later
					// PlayMusic("") returns early.
					s_szCurrentMusicFileName = "";
					CSoundSystem.StopMusic();
				}
			}
        }

		public static void StopMusic()
		{	
			PlayMusic("");
		}

        public static void SetMusicFade(float fFade)
        {
            // 0 is full volume and 1 is silent, because the fade is applied as (1 - fade).
            s_fMusicFade = fFade;
            UpdateMusicVolume();
        }

		//update the volume according to current music fade and music ducking
        public static void UpdateMusicVolume()
        {
            // Combine music fade with music ducking
            float fVolume = CMath.Lerp(1.0f, s_fMusicDuckTarget, s_fMusicDuck);
            // Duck 0 gives 1; duck 1 gives the target scale. For example, with target 0.2, duck
            // 0.5 and fade 0.25, the result is 0.6 × 0.75 = 0.45.
            float fFade = (1.0f - s_fMusicFade) * fVolume;

            // Bring in user volume
            float fUserVolume = s_fMusicVolume * fFade;

            CSoundSystem.SetMasterMusicVol(fUserVolume);
        }

        public static void DuckMusic(float fDuration, float fTargetVolScale = 0.0f)
        {
            // A shorter request never cuts short a longer duck that is already running, and it
            // also keeps the old target volume.
            if (fDuration > s_fMusicDuckTimer)
            {
                // "Kicks" the music back up, or if the current ducking is longer than the duration we're asking for it does nothing
                s_fMusicDuckTimer = fDuration;
                s_fMusicDuckTarget = fTargetVolScale;
            }
        }

		public static void SetMasterVolumes(int iMusicVol, int iSFXVol)
        {
            // The levels are on a 0–10 scale, so 7 maps to 0.7 of the limit.
            s_fMusicVolume = g_fMusicVolumeLimit * ((float)(iMusicVol) * 0.1f);

            s_fSFXVolume = g_fSFXVolumeLimit * ((float)(iSFXVol) * 0.1f);

            CSoundSystem.SetMasterSFXVol(s_fSFXVolume);
            UpdateMusicVolume();
        }

    }
}
