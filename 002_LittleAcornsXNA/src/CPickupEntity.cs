/*
 * A collectable, which may be an acorn, a fruit or a power-up, run as a state machine. From
 * Active, collection moves it to CollectEffect, and it is then either removed or waits and
 * respawns through WaitingForSpawn and Spawning. Fruit start held in WaitingForSpawn and are only
 * released in single-player once every acorn is collected. The static chain fields are shared by
 * all pickups, so acorns grabbed in quick succession raise the sound pitch. Render must run before
 * RenderLate because the glow is parented to the transform Render sets.
 */
using TwoDeeXNA;
using Microsoft.Xna.Framework;

namespace LittleAcornsXNA {
  class CPickupEntity : CEntity {

    /// <summary>
    /// Shared by every pickup. The -10000 start means the first pickup never counts as part of a
    /// chain.
    /// </summary>
    private static float s_fLastPickupTime = -10000;
    /// <summary>
    /// Multiplied by 1.05 for each non-power-up collected within 1 s of the previous one, giving 1,
    /// then 1.05, then 1.1025. It is reset to 1 otherwise.
    /// </summary>
    private static float s_fPickupSoundPitch = 1;
    private static float s_fPowerupRespawnDelay = 15;
    private static float s_fPickupGlowStrength = 0.7f;
    /// <summary>
    /// Indexed by (int)EPickup, so each type drawn needs an entry. Frames 6 and 7 are skipped.
    /// </summary>
    private static int[] s_aPickupTypeToFrame = {
      0,
      1,
      2,
      3,
      4,
      5,
      8,
      9,
      10,
      11,
    };

    /// <summary>
    /// Rest position before bobbing. Linked pickups recompute it from their target each frame.
    /// </summary>
    private SVector2D m_vOrigin;
    /// <summary>
    /// Fixed at Init, so a linked pickup keeps the same offset from its target.
    /// </summary>
    private SVector2D m_vLinkOffset;
    /// <summary>
    /// Where an unlinked pickup returns to when it respawns.
    /// </summary>
    private SVector2D m_vInitialPos;
    /// <summary>
    /// Bobbing phase in the range 0 to 1, wrapping.
    /// </summary>
    private float m_fTimer;
    private EPickup m_eType;
    private bool m_bFruit;
    private bool m_bPowerUp;
    private bool m_bRespawns;
    /// <summary>
    /// While true, WaitingForSpawn does not count down. It is cleared only by the fruit release
    /// check.
    /// </summary>
    private bool m_bRespawnHold;
    private float m_fRespawnTimer;
    /// <summary>
    /// Only the Time pickup flies to the HUD when collected.
    /// </summary>
    private bool m_bAnimToHUD;

    private CSpriteSheet m_Sprites;
    private CSpriteDef m_GlowSprite;
    private CSpriteDef m_PowerupGlow;

    EPickupState m_eState;
    private float m_fStateTimer;
    private uint m_uCol;
    private uint m_uGlowCol;

    /// <summary>
    /// Set while attached to an enemy, and it changes the draw depth.
    /// </summary>
    private bool m_bLinkedToEnemy;
    private float m_fAngle, m_fScale;
    private float m_fBaseScale;
    private CXForm2D m_xf;

    public CPickupEntity(CEntityManager mgr, CEntityInstanceData inst, EPickup eType) : base(mgr, inst) {
      m_eType = eType;
    }

    /// <summary>
    /// Lower EPickup values give higher numbers, from 99 downward.
    /// </summary>
    public override int GetUpdatePriority() {
      return 99 - (int)m_eType;
    }

    public override void Init() {

      SetCollisionBounds(22, 22, 22, 22);
      m_fVisCheckRadius = 40;

      // Origin is lifted 6 units toward negative Y, which is upward here.
      m_vInitialPos = m_vOrigin = m_vPos - new SVector2D(0, 6);

      m_Sprites = new CSpriteSheet();
      m_GlowSprite = new CSpriteDef();
      m_PowerupGlow = new CSpriteDef();

      m_Sprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.Pickups), 16, 64, 64, -1, -1);
      m_GlowSprite.Init(m_Manager.GetEntityMaterial(EEntityTexture.Glow), 0, 0, 32, 32, 16, 16);
      m_PowerupGlow.Init(m_Manager.GetEntityMaterial(EEntityTexture.PowerupGlow), 0, 0, 128, 128, 64, 64);

      // Varies the starting phase with position so that neighbouring pickups bob out of step. For
      // example, (100, 150) gives 250 / 400 = 0.625.
      m_fTimer = CMath.FMod((m_vPos.fX + m_vPos.fY) / 400.0f, 1.0f);

      m_eState = EPickupState.Active;
      m_fStateTimer = 0;
      m_uCol = 0xFFFFFFFF;
      m_uGlowCol = CRender.RGBA(s_fPickupGlowStrength, s_fPickupGlowStrength, s_fPickupGlowStrength, 1);

      m_fScale = m_fBaseScale = 0.9f;
      m_fAngle = 0;

      m_bAnimToHUD = (m_eType == EPickup.Time);

      m_xf = new CXForm2D();

      // Every Init resets the shared chain state.
      s_fLastPickupTime = -10000;
      s_fPickupSoundPitch = 1;

      m_bLinkedToEnemy = false;
      if (m_LinkTarget != null) {
        m_vLinkOffset = m_vOrigin - m_LinkTarget.GetPosition();
      }

      if ((m_eType == EPickup.Speed) ||
          (m_eType == EPickup.Jump) ||
          (m_eType == EPickup.Invincibility) ||
          (m_eType == EPickup.Time)) {

        m_bPowerUp = true;
        m_bFruit = false;
        // Power-ups come back 15 s after their collect effect ends, except Time, which does not
        // respawn.
        m_bRespawns = (m_eType != EPickup.Time);
        m_fRespawnTimer = s_fPowerupRespawnDelay;
        m_bRespawnHold = false;

      } else if ((m_eType >= EPickup.Fruit1) && (m_eType <= EPickup.Fruit5)) {

        m_bPowerUp = false;
        m_bFruit = true;
        m_bRespawns = false;
        m_fRespawnTimer = 0;
        m_bRespawnHold = true;
        m_eState = EPickupState.WaitingForSpawn;
        m_fRespawnTimer = CMath.RandomFloat() * 0.5f;

      } else {

        m_bPowerUp = false;
        m_bFruit = false;
        m_bRespawns = false;
        m_bRespawnHold = false;
        m_fRespawnTimer = 0;
      }
    }

    public override bool Update(float fTimeStep) {
      // 0.4 per second gives a 2.5 s bob cycle.
      m_fTimer += fTimeStep * 0.4f;
      if (m_fTimer > 1.0f) {
        m_fTimer -= 1.0f;
      }

      switch (m_eState) {

        case EPickupState.Active: {

            if (m_LinkTarget != null) {
              m_bLinkedToEnemy = false;

              m_vOrigin = m_LinkTarget.GetPosition() + m_vLinkOffset;
              m_vPos.fX = m_vOrigin.fX;
              m_vPos.fY = m_vOrigin.fY;

              if (m_LinkTarget.IsEnemy()) {
                m_bLinkedToEnemy = true;
              }
            }

            // Acorns and fruit make both players look toward them; power-ups do not.
            if (!m_bPowerUp) {
              if (m_bFruit) {
                m_Manager.GetPlayer().LookAtTarget(m_vOrigin, EPlayerLookAt.Fruit);
                if (m_Manager.GetSecondPlayer() != null) {
                  m_Manager.GetSecondPlayer().LookAtTarget(m_vOrigin, EPlayerLookAt.Fruit);
                }
              } else {
                m_Manager.GetPlayer().LookAtTarget(m_vOrigin, EPlayerLookAt.Acorn);
                if (m_Manager.GetSecondPlayer() != null) {
                  m_Manager.GetSecondPlayer().LookAtTarget(m_vOrigin, EPlayerLookAt.Acorn);
                }
              }
            }

            // Only pickups that passed the visibility check animate or can be collected.
            if (m_bVisCheck) {

              // The tilt swings ±8 degrees once per cycle, and the vertical float of ±3 units runs
              // twice per cycle.
              m_fAngle = CMath.Sin(m_fTimer * CMath.TWO_PI) * 8;
              var fFloat = -CMath.Sin(m_fTimer * CMath.Pi() * 4.0f) * 3;
              m_vPos.fX = m_vOrigin.fX;
              m_vPos.fY = m_vOrigin.fY + fFloat;

              if (m_LinkTarget != null) {
                m_LinkTarget.AdjustAttachedPickup(ref m_vPos, ref m_fAngle);
              }

              CPlayerEntity pCollectingPlayer = null;
              // The first player wins if both overlap on the same frame.
              if (m_Manager.GetPlayer().CollisionTest(this)) {
                pCollectingPlayer = m_Manager.GetPlayer();
              } else if (m_Manager.GetSecondPlayer() != null && m_Manager.GetSecondPlayer().CollisionTest(this)) {
                pCollectingPlayer = m_Manager.GetSecondPlayer();
              }

              if (pCollectingPlayer != null) {

                m_eState = EPickupState.CollectEffect;
                m_fStateTimer = 1;

                // Freezes the effect's start at the spot where it was collected.
                m_vOrigin = m_vPos;

                var fAbsoluteTime = m_Manager.GetAbsoluteTime();
                // Power-ups neither extend nor reset the pitch chain.
                if (!m_bPowerUp) {
                  var fChainTriggerInterval = 1;
                  if (fAbsoluteTime < s_fLastPickupTime + fChainTriggerInterval) {
                    s_fPickupSoundPitch *= 1.05f;
                  } else {
                    s_fPickupSoundPitch = 1;
                  }
                  s_fLastPickupTime = fAbsoluteTime;
                }

                var pLevelData = m_Manager.GetLevelData();
                // Counts every collection, so a respawning power-up adds to this count each time
                // it is taken.
                pLevelData.IncCollectedCollectables();

                if (m_eType == EPickup.Acorn) {

                  pCollectingPlayer.SpawnAcornParticles(m_vPos);

                  pLevelData.IncCollectedAcorns();
                  // Fires when the last acorn is taken.
                  if (pLevelData.GetCollectedAcorns() >= pLevelData.GetTotalAcorns()) {
                    m_Manager.GetHUD().TriggerPopup(EHUDMessage.AcornsCleared);
                  }
                }

                if (m_bPowerUp) {
                  if (m_eType == EPickup.Invincibility) {
                    pCollectingPlayer.TriggerPowerUp(EPlayerPowerUp.Invincibility);
                  }
                  if (m_eType == EPickup.Speed) {
                    pCollectingPlayer.TriggerPowerUp(EPlayerPowerUp.Speed);
                  }
                  if (m_eType == EPickup.Jump) {
                    pCollectingPlayer.TriggerPowerUp(EPlayerPowerUp.Jump);
                  }
                  if (m_eType == EPickup.Time) {
                    pCollectingPlayer.TriggerPowerUp(EPlayerPowerUp.Time);
                  }
                } else if (m_bFruit) {
                  m_Manager.GetLevelData().IncCollectedFruit();
                  CGameSounds.Play(EGameSound.Fruit);

                  new CParticleEmitterEntity(m_Manager, m_Manager.GetParticleDef(EParticleDef.Fruit), m_vPos);

                  if (m_Manager.GetLevelData().GetCollectedFruit() == m_Manager.GetLevelData().GetTotalFruit()) {
                    CGameSounds.Play(EGameSound.ExitOpen);
                    m_Manager.GetHUD().TriggerPopup(EHUDMessage.FruitCleared);
                  }
                  CAchievements.ReportProgress(EAchievement.EAchi_FruitFrenzy, 1, false);
                } else {
                  CGameSounds.Play(EGameSound.Acorn, 1, s_fPickupSoundPitch);
                }
              }
            }
            break;
          }

        case EPickupState.CollectEffect: {
            // The effect lasts about 0.83 s for the HUD flight, 0.4 s for power-ups and about 0.67
            // s otherwise.
            if (m_bAnimToHUD) {
              m_fStateTimer -= fTimeStep * 1.2f;
            } else if (m_bPowerUp) {
              m_fStateTimer -= fTimeStep * 2.5f;
            } else {
              m_fStateTimer -= fTimeStep * 1.5f;
            }

            if (m_fStateTimer <= 0) {
              // Respawning pickups wait the respawn delay hidden, with both colours zeroed.
              if (m_bRespawns) {
                m_fStateTimer = m_fRespawnTimer;
                m_eState = EPickupState.WaitingForSpawn;
                m_uCol = m_uGlowCol = 0;
              } else {
                // Non-respawning pickups return false once the effect ends.
                return false;
              }

            } else {
              if (m_bAnimToHUD == true) {
                // The target is 100, 60 in from the 2D view's minimum corner. X moves linearly,
                // while Y is double-smoothstepped so that it lags and then catches up.
                var v = CRender.GetTwoDeeMin();
                v += new SVector2D(100, 60);

                m_vPos.fX = CMath.Lerp(m_vOrigin.fX, v.fX, 1 - m_fStateTimer);
                m_vPos.fY = CMath.Lerp(m_vOrigin.fY, v.fY,
                    CMath.SmoothStep(CMath.SmoothStep(1 - m_fStateTimer)));

                // Scale runs from 0.92 down to 0.72 as the timer falls.
                m_fScale = m_fBaseScale * 0.8f + m_fStateTimer * 0.2f;

              } else if (m_bPowerUp == true) {
                m_vPos = m_vOrigin;

                // Power-ups grow from 0.9 to 2.4.
                m_fScale = m_fBaseScale + (1 - m_fStateTimer) * 1.5f;

              } else {
                m_vPos = m_vOrigin;
                // Acorns and fruit hop up to 85 units along a sine arc while spinning one full
                // turn.
                m_vPos.fY -= (85 * CMath.Sin(m_fStateTimer * CMath.Pi()));

                m_fScale = m_fBaseScale * 0.8f + m_fStateTimer * 0.2f;
                m_fAngle = (1 - m_fStateTimer) * 360;
              }

              // fade out as we complete
              if (m_fStateTimer > 0.5f) {
                var fAlpha = (m_fStateTimer - 0.5f) * 2;

                m_uCol = CRender.ReplaceAlpha(m_uCol, fAlpha);
                m_uGlowCol = CRender.RGBA(
                    fAlpha * s_fPickupGlowStrength,
                    fAlpha * s_fPickupGlowStrength,
                    fAlpha * s_fPickupGlowStrength,
                    1);
              } else {
                var fInt = m_fStateTimer;
                m_uCol = CRender.RGBA(fInt, fInt, fInt, 0);
              }
            }
          }
          break;

        case EPickupState.WaitingForSpawn: {
            if (!m_bRespawnHold) {
              m_fStateTimer -= fTimeStep;
              if (m_fStateTimer <= 0) {
                m_fStateTimer = 1;
                m_eState = EPickupState.Spawning;

                m_uCol = m_uGlowCol = 0;
              }
            } else {
              // Releases a held fruit only in single-player, once the acorn count reaches the
              // total and LevelUnlocked(1) returns true.
              if (m_bFruit && !CGame.GetInstance().IsCoopGame() &&
                  m_Manager.GetLevelData().GetCollectedAcorns() >= m_Manager.GetLevelData().GetTotalAcorns()) {
                if (CGame.GetInstance().GetGameData().LevelUnlocked(1) == true) {
                  m_bRespawnHold = false;
                }
              }
            }
          }
          break;

        case EPickupState.Spawning: {
            // Spawning takes 0.5 s.
            m_fStateTimer -= fTimeStep * 2;

            if (m_LinkTarget != null) {
              m_vOrigin = m_LinkTarget.GetPosition() + m_vLinkOffset;
              m_vPos.fX = m_vOrigin.fX;
              m_vPos.fY = m_vOrigin.fY;
            }

            if (m_fStateTimer <= 0) {
              m_fTimer = 0;
              m_fScale = m_fBaseScale;
              m_eState = EPickupState.Active;
              m_uCol = 0xFFFFFFFF;
              m_uGlowCol = CRender.RGBA(s_fPickupGlowStrength, s_fPickupGlowStrength, s_fPickupGlowStrength, 1);
            } else {
              var fInt = 1 - m_fStateTimer;

              // Scale bounces in from 0 to the base scale, while colour and glow rise linearly.
              m_fScale = m_fBaseScale * CMath.BounceIn(fInt);
              m_fAngle = 0;

              if (m_LinkTarget == null) {
                m_vOrigin = m_vInitialPos;
              }

              m_vPos = m_vOrigin;
              m_uCol = CRender.RGBA(fInt, fInt, fInt, fInt);
              m_uGlowCol = CRender.RGBA(fInt * s_fPickupGlowStrength, fInt * s_fPickupGlowStrength, fInt * s_fPickupGlowStrength, 1);
            }
          }
          break;
      }
      return true;
    }

    public override void Render() {
      // Nothing is drawn while waiting to spawn.
      if (m_eState != EPickupState.WaitingForSpawn) {

        int iFrame = s_aPickupTypeToFrame[(int)m_eType];

        // 10.5, just behind EntityDepth.Enemy, replaces EntityDepth.Pickup when the pickup is
        // attached to an enemy.
        float fDepth = m_bLinkedToEnemy ? 10.5f : EntityDepth.Pickup;
        CRenderBuffer rb;

        // A Time pickup flying to the HUD moves to scene buffer 1 at depth -0.5.
        if (m_bAnimToHUD && m_eState == EPickupState.CollectEffect) {
          fDepth = -0.5f;
          rb = m_Manager.GetSceneRenderBuffer(1);
        } else {
          rb = m_Manager.GetSceneRenderBuffer(0);
        }

        if (m_bPowerUp) {
          // Power-up glow rotates 30 degrees per second of absolute time.
          float fInt = m_Manager.GetAbsoluteTime() * 30;

          m_xf.Set(fInt, 1, 1, m_vPos.fX, m_vPos.fY, 0, null);
          rb.DrawSprite(m_xf, m_PowerupGlow, m_uGlowCol, fDepth + 0.25f);
        }

        // Stored in m_xf because RenderLate parents the glow to it.
        m_xf.Set(m_fAngle, m_fScale, m_fScale, m_vPos.fX, m_vPos.fY, 0, null);
        rb.DrawSprite(m_xf, m_Sprites, iFrame, m_uCol, fDepth);
      }
    }

    /// <summary>
    /// Draws the glow as a child of m_xf at 1.4 scale, counter-rotating at twice the tilt. It is
    /// offset (-10, -4) for Jump and (-10, -8) otherwise, 0.25 below the pickup's depth.
    /// </summary>
    public override void RenderLate() {
      if (m_eState != EPickupState.WaitingForSpawn) {

        CRenderBuffer rb = m_Manager.GetSceneRenderBuffer(0);

        int iFrame = s_aPickupTypeToFrame[(int)m_eType];

        CXForm2D xf = CXForm2D.GetTempInstance();

        float fDepth = m_bLinkedToEnemy ? 10.5f : EntityDepth.Pickup;

        if (m_bAnimToHUD && m_eState == EPickupState.CollectEffect) {

          fDepth = -0.5f;
          rb = m_Manager.GetSceneRenderBuffer(1);

        } else {

          rb = m_Manager.GetSceneRenderBuffer(0);
        }

        if (m_eType == EPickup.Jump) {
          xf.Set(-m_fAngle * 2, 1.4f, 1.4f, -10, -4, 0, m_xf);
        } else {
          xf.Set(-m_fAngle * 2, 1.4f, 1.4f, -10, -8, 0, m_xf);
        }
          rb.DrawSprite(xf, m_GlowSprite, m_uGlowCol, fDepth - 0.25f);
        }
      }
    }
}
