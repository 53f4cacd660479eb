using TwoDeeXNA;

namespace LittleAcornsXNA
{
    //Exit item
	public class CExitEntity : CEntity
	{
        public struct SExitStar // data for effect once open
        {
            public SVector2D vPos;
            public float fLife;
            public float fDecay;
            public float fScale;
            public float fAngle;
            public float fRotVel;
            public float fOffset; // spiral offset
            public int iFrame;
            public uint uCol;
        }
        /// <summary>
        /// The star array is rebuilt to this size on every Init.
        /// </summary>
        protected const int NumExitStars = 20;

        // Animations
        protected CSpriteSheet m_Sprites;
        protected CSpriteDef m_SwirlSprite;

        // State
        protected bool m_bOpen;

        // Effect
        protected bool m_bExitEffect;
        protected float m_fExitEffectFade;
        protected float m_fPlayerExitAnim;
        protected bool m_bLocked;

        protected bool m_bPopupDone;

        protected SExitStar[] m_aStars;
        // Constructor
        public CExitEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
		{
            // Setup sprites
            m_Sprites = new CSpriteSheet();
            m_Sprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.Exit), 2, 128, 128, 64, 122);

            // Setup collision bounds
            SetCollisionBounds(4, 4, 16, 0);

            // Setup swirl sprite
            m_SwirlSprite = new CSpriteDef();
            m_SwirlSprite.Init( m_Manager.GetEntityMaterial(EEntityTexture.ExitSwirl), 0, 0, 128, 128, 64, 64 );

            m_fExitEffectFade = 0.0f;
        }

        // Init the entity to its pretrigger state and reset animations
        public override void Init()
        {
            m_bOpen = false;
            m_bExitEffect = false;
            m_bLocked = false;
            // This starts as true, so a player who spawns near the closed exit gets no popup until
            // they have left the reset distance.
            m_bPopupDone = true;
            m_fPlayerExitAnim = 0.0f;

            // Setup the 'twinkles'
            m_aStars = new SExitStar[NumExitStars];
            for (int s = 0; s < NumExitStars; s++)
            {
                RespawnStar(s);

                // Need to give them a spawn period
                m_aStars[s].fLife = CMath.RandomFloat();
            }
        }

        // Update the entity
        public override bool Update(float fTimeStep)
        {
            if (!m_bOpen && !m_bLocked) // yet to open!
            {
                // Check if anywhere near us to help the player out
                SVector2D vPlayerPos = m_Manager.GetNearestPlayer(m_vPos).GetPosition();
                vPlayerPos -= m_vPos;
                float fPlayerDistance = vPlayerPos.MagnitudeSquared();
                const float fPopupDistance = 80;
                const float fPopupDistanceReset = 450;

                // The comparison uses squared distance, so the thresholds are squared too.
                if (fPlayerDistance < fPopupDistance*fPopupDistance)
                {
                    if (!m_bPopupDone) // only trigger on entry to area
                    {
                        m_Manager.GetHUD().TriggerPopup(EHUDMessage.ExitClosed);
                        m_bPopupDone = true;
                    }
                }
                // The gap between 80 and 450 units stops the popup from firing again while the
                // player hovers near the edge.
                if (fPlayerDistance > fPopupDistanceReset*fPopupDistanceReset)
                {
                    m_bPopupDone = false;
                }
            }

            if (!m_bOpen && !m_bLocked)
            {
                // Check opening criteria 
                CLevelData LevelData = m_Manager.GetLevelData();
                // Using >= means a level with zero acorns and zero babies opens on the first
                // update.
                if (LevelData.GetCollectedAcorns() >= LevelData.GetTotalAcorns() && LevelData.GetCollectedBabySquirrels() >= LevelData.GetTotalBabySquirrels())
                {
                    if (LevelData.GetCollectedAcorns() > 0) // only play sfx if there actually are acorns!
                    {
                        CGameSounds.Play(EGameSound.ExitOpen);
                    }
                    m_bOpen = true;
                    m_bExitEffect = true;
                }
            }
            else
            {
                // Look at the player in question
                m_Manager.GetPlayer().LookAtTarget(m_vPos, EPlayerLookAt.Exit);
                if (m_Manager.GetSecondPlayer() != null)
                {
                    m_Manager.GetSecondPlayer().LookAtTarget(m_vPos, EPlayerLookAt.Exit);
                }
            }

            // Check for player/player2 exiting(there can be only 1).
            CPlayerEntity PlayerSecond = m_Manager.GetSecondPlayer();
            // The exit animation advances at 0.8 per second, so it takes 1.25 seconds to complete.
            // ExitShut plays only on the step that crosses 1.
            if (m_Manager.GetPlayer().IsExiting() || (PlayerSecond != null && PlayerSecond.IsExiting()))
            {
                float fOldPlayerExitAnim = m_fPlayerExitAnim;
                m_fPlayerExitAnim = CMath.Min(1.0f, m_fPlayerExitAnim + fTimeStep * 0.8f);

                // Trigger shut exit sound when acorn animation ends
                if(m_fPlayerExitAnim >= 1.0f && fOldPlayerExitAnim < 1.0f)
                {
                    CGameSounds.Play(EGameSound.ExitShut);
                }
            }

            // constant update for background effect
            if (m_bExitEffect)
            {
                // Tell me when you're off again
                if (!m_bLocked)
                {
                    m_fExitEffectFade = CMath.Min(1.0f, m_fExitEffectFade + fTimeStep * 3.0f);
                }
                else
                {
                    // Fading back to 0 over a third of a second resets the exit to closed, even
                    // though it stays locked.
                    m_fExitEffectFade = CMath.Min(1.0f, m_fExitEffectFade - fTimeStep * 3.0f);
                    if (m_fExitEffectFade <= 0.0f)
                    {
                        m_fExitEffectFade = 0.0f;
                        m_bExitEffect = false;
                        m_bOpen = false;
                    }
                }

                // Spin twinkle stars
                float fSwirlVel = CMath.SmoothStep(1.0f - m_fPlayerExitAnim);

                for (int s = 0; s < NumExitStars; s++)
                {
                    // Age star
                    m_aStars[s].fLife -= fTimeStep * m_aStars[s].fDecay;
                    if (m_aStars[s].fLife <= 0.0f)
                    {
                        RespawnStar(s);
                    }

                    // Update position
                    float fRadius = 32.0f + (m_aStars[s].fLife * 96.0f) * fSwirlVel;
                    float fAngle = m_aStars[s].fOffset + (m_aStars[s].fLife * CMath.Pi() * 1.25f);
                    m_aStars[s].vPos.fX = m_vPos.fX + CMath.Sin(fAngle) * fRadius;
                    m_aStars[s].vPos.fY = m_vPos.fY - 45.0f + CMath.Cos(fAngle) * fRadius;

                    // Update rotation
                    m_aStars[s].fAngle += m_aStars[s].fRotVel * fTimeStep;

                    // Update opacity
                    float fAlpha = fSwirlVel * m_fExitEffectFade * CMath.Sin(m_aStars[s].fLife * CMath.Pi());
                    m_aStars[s].uCol = CRender.RGBA(fAlpha, fAlpha, fAlpha, fAlpha * 0.8f);
                }
            }

			return true;
		}

		// Render in full detail
		public override void Render()
		{
            // Setup a temporary transform instance
			CXForm2D Temp = CXForm2D.GetTempInstance();
			Temp.Set( 0.0f, 1.0f, 1.0f, m_vPos.fX, m_vPos.fY, 0.0f, null );

            // Get draw queues
            CRenderBuffer SceneQueueSpr = m_Manager.GetSceneRenderBuffer(0);
            CRenderBuffer SceneQueueEffect = m_Manager.GetSceneRenderBuffer(0);

            // Frame 1 is the open look, held until the exit animation finishes. After that the
            // closed frame shows again.
            int iFrame = (m_bOpen && m_fPlayerExitAnim < 1.0f) ? 1 : 0;

            // Draw exit sprite
            SceneQueueSpr.DrawSprite(Temp, m_Sprites, iFrame, uint.MaxValue, EntityDepth.Exit);

            // If it is opening then start the star effect
            if (m_bExitEffect)
            {
                // Draw the ghost
                SVector TempFadedBlue = new SVector(0.35f, 0.35f, 0.425f, m_fExitEffectFade * (1.0f - m_fPlayerExitAnim));
                uint uTempFadedBlue = TempFadedBlue.ToARGB();

                float fRotation = 60 * m_Manager.GetAbsoluteTime();
                float fScale = 1.65f + m_fPlayerExitAnim * 0.75f;
                Temp.Set(fRotation, fScale, fScale, m_vPos.fX, m_vPos.fY - 45.0f, 0.0f, null);
                // Add ghost to buffer
                SceneQueueEffect.DrawSprite(Temp, m_SwirlSprite, uTempFadedBlue, -4);

                // Draw the particles
                CSpriteSheet ExitParticleSprites = m_Manager.GetParticleSprites();
                for (int s = 0; s < NumExitStars; s++)
                {
                    Temp.Set(m_aStars[s].fAngle, m_aStars[s].fScale, m_aStars[s].fScale, m_aStars[s].vPos.fX, m_aStars[s].vPos.fY, 0.0f, null);

                    // Add star to buffer
                    SceneQueueEffect.DrawSprite( Temp, ExitParticleSprites, m_aStars[s].iFrame, m_aStars[s].uCol, -5);
                }
            }
		}

        protected void RespawnStar(int i)
        {
            m_aStars[i].fLife = 1.0f; // dynamic "time remaining"
            // The decay falls between 0.15 and 0.25 per second, so a star lives about 4 to 6.7
            // seconds.
            m_aStars[i].fDecay = 0.25f - 0.1f * CMath.RandomFloat(); // influences rate of descent to origin
            m_aStars[i].fOffset = CMath.RandomFloat() * CMath.TWO_PI; // evens out distribution while looping
            // Spin falls between -40 and 0, so stars only ever spin one way.
            m_aStars[i].fRotVel = -40.0f + CMath.RandomFloat() * 40.0f; // spin speed of star
            m_aStars[i].fAngle = CMath.RandomFloat() * 360.0f; // initial star orientation
            m_aStars[i].iFrame = 5; // pick any star sprite
            m_aStars[i].fScale = 0.25f + 0.25f * CMath.RandomFloat(); // individual scale inc. global scale applied to centre
            m_aStars[i].uCol = uint.MaxValue;
        }

        // Accessors
        public bool IsOpen()
        {
            return m_bOpen;
        }

        // Lock this exit (used on boss death, prevents this exit opening!)
        public void Lock()
        {
            m_bLocked = true;
        }

	}
}
