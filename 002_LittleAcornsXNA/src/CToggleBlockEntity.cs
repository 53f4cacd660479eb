/*
 * A map tile that switches solid on or off for every block together through one shared flag.
 * Update eases each block's state toward the target at 3.5 per second. The solid tile is written
 * only once the block is fully on, and it is cleared as soon as shrinking starts. Reaching full on
 * kills any active enemy overlapping the block. Render draws the scaling tile only while a block
 * is animating.
 */
using TwoDeeXNA;
using Microsoft.Xna.Framework;

namespace LittleAcornsXNA {
class CToggleBlockEntity : CEntity {

  /// <summary>
  /// Shared by all blocks. Toggle flips it and Reset clears it.
  /// </summary>
  protected static bool s_bToggled = false;

  private SVector2D m_vRenderPos;
  private int m_iTileX, m_iTileY;
  private bool m_bInitiallyOn;
  private bool m_bRender;
  /// <summary>
  /// Ranges from 0 (off) to 1 (fully on).
  /// </summary>
  private float m_fState;

  public static void Reset() {
    s_bToggled = false;
  }

  public static void Toggle() {
    CGameSounds.Play(EGameSound.ToggleBlock);
    s_bToggled = !s_bToggled;
  }

  public CToggleBlockEntity(CEntityManager mgr, CEntityInstanceData inst, int iTX, int iTY, bool bInitiallyOn) : base(mgr, inst) {

    m_iTileX = iTX;
    m_iTileY = iTY;
    m_bInitiallyOn = bInitiallyOn;
    m_fState = m_bInitiallyOn ? 1 : 0;
  }

  public override void Init() {

    m_vPos = m_Manager.GetMap().GetTileTopLeftPos(m_iTileX, m_iTileY);
    m_vRenderPos = m_vPos + new SVector2D(32, 24);
    m_fVisCheckRadius = 80;

    m_bRender = false;

    SetCollisionBounds(1, 65, 1, 49);
  }

  public override bool Update(float fTimeStep) {

    // Works as an exclusive-or: a block that starts on turns off while the flag is set, and the
    // reverse.
    bool bShouldBeOn = (s_bToggled != m_bInitiallyOn);
    m_bRender = false;

    // At 3.5 per second, growing takes about 0.29 s.
    if (bShouldBeOn && m_fState < 1) {
      m_bRender = true;
      m_fState += fTimeStep * 3.5f;
      if (m_fState >= 1) {
        m_fState = 1;
        m_Manager.GetMap().SetTile(m_iTileX, m_iTileY, (int)ESpecialTile.ToggleblockOn, true);
        int iNumEnemies = CEnemy.GetNumActiveEnemies();
        // Any enemy overlapping the newly solid tile dies, skipping this block itself.
        for (int j = 0; j < iNumEnemies; j++) {
          CEnemy pEnemy = CEnemy.GetActiveEnemy(j);
          CEntity pEntity = pEnemy.GetEntity();
          if (pEntity != this) {
            if (CollisionTest(pEntity)) {
              pEnemy.SetDead(false);
            }
          }
        }
      }
    }

    if (!bShouldBeOn && m_fState > 0) {
      // The tile is removed on the first shrinking frame, only when the block was fully on, so it
      // stops being solid before the animation ends.
      if (m_fState >= 1) {
        if (m_bVisCheck) {
          new CParticleEmitterEntity(m_Manager, m_Manager.GetParticleDef(EParticleDef.Toggle), m_vRenderPos);
        }
        m_Manager.GetMap().SetTile(m_iTileX, m_iTileY, (int)ESpecialTile.ToggleblockOff, true);
      }
      m_bRender = true;
      m_fState -= fTimeStep * 3.5f;
      if (m_fState <= 0) {
        m_fState = 0;
      }
    }

    return true;
  }

  public override void Render() {
    // At rest nothing is drawn here, since the map tile itself shows the on state.
    if (m_bRender) {
      CRenderBuffer pRB = m_Manager.GetSceneRenderBuffer(1);

      CTileDef pToggleTile = m_Manager.GetMap().GetTileDef((int)ESpecialTile.ToggleblockOn);
      CXForm2D pXForm = CXForm2D.GetTempInstance();

      float fEasedState = CMath.EaseIn(m_fState);
      pXForm.Set(0, fEasedState, fEasedState, m_vRenderPos.fX, m_vRenderPos.fY, 0, null);
      // Drawn at -32, -24 from the centred transform, so scaling happens about the tile's middle.
      pToggleTile.Render(m_Manager.GetMap(), pRB, -32, -24, pXForm);
    }
  }
}
}
