/*
 * Drives a stationary raccoon enemy that waits for a player in its line of fire, raises a pistol,
 * fires three peashooter shots with recoil and then settles back. Update runs the shared CEnemy
 * logic first. While the enemy is active, it follows an optional link target, steps the Idle,
 * Acquired, Shooting, Cooldown state machine on the CEnemy state timer, applies recoil to the
 * drawn position and tests both players for a killing hit. Render builds a hierarchy of transforms
 * from the base and blends between the relaxed and aiming poses by m_fWeaponAngle. Init must run
 * before Update or Render, because it creates the sprite set and captures the base position and
 * link offset.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
public class CRaccoonEntity : CEntity
{	
	private const float		g_fRaccoonHalfHeight			= 32.0f;

	private const float		g_fRaccoonShootYThreshold		= 48.0f;

	private const float		g_fRaccoonShootMaxXDist			= 640.0f;

	private const float		g_fTotalRecoil					= 32.0f;
	
	
	/// <summary>
	/// Rest position; each active frame m_vPos is rebuilt from it, so recoil never accumulates.
	/// </summary>
	protected SVector2D						m_vBasePos;
	
	protected SVector2D						m_vLinkOffset;
	
	/// <summary>
	/// Either +1 or -1; a horizontal distance multiplied by it is positive only on the side the
	/// raccoon faces.
	/// </summary>
	protected float							m_fDirection;


	protected CSpriteSet					m_xSprites;
	
	protected ERaccoonState					m_eRacoonState;
	
	/// <summary>
	/// 0 when relaxed, 1 when fully aimed; it drives the pose blend in Render.
	/// </summary>
	protected float							m_fWeaponAngle;
	
	protected float							m_fWeaponScale;
	
	/// <summary>
	/// Rises by 0.333 per shot, so three shots give about 1, a full 32-pixel push back.
	/// </summary>
	protected float							m_fRecoilTarget;
	
	protected float							m_fRecoil;	
	
	private static SSpriteFrame[] g_aRaccoonFrames = new SSpriteFrame[]	
	{
		new SSpriteFrame(64,0,64,84,33,82),			// 0 = base
		new SSpriteFrame(0,0,64,58,25,32),			// 1 = wagging bush
		new SSpriteFrame(30,96,18,24,9,1),			// 2 = punch right back arm
		new SSpriteFrame(4,96,22,24,14,12),			// 3 = left back arm
		new SSpriteFrame(86,100,20,8,10,4),			// 4 = open eyes
		new SSpriteFrame(81,112,30,7,14,4),			// 5 = closed eyes
		new SSpriteFrame(0,66,48,12,45,6),			// 6 = pistol
	};
	
	public CRaccoonEntity( CEntityManager mgr, CEntityInstanceData inst ) : base(mgr,inst)
	{
		SetCollisionBounds( 24.0f, 24.0f, 68.0f, 0.0f );
		
		m_fVisCheckRadius = 64.0f;
		
		m_Enemy = new CEnemy();
	}

	public override void Init()
	{
		m_Enemy.Init( this );
		
		m_xSprites = new CSpriteSet();
		m_xSprites.Init( m_Manager.GetEntityMaterial(EEntityTexture.EnemyRaccoon), g_aRaccoonFrames, g_aRaccoonFrames.GetLength(0) );
		
		// A mirrored instance (negative X scale) faces +1 and any other faces -1; Render uses
		// -m_fDirection as its X scale to match.
		m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0.0f ? 1.0f : -1.0f;
		
		m_vBasePos = m_vPos;
		
		m_eRacoonState = ERaccoonState.Idle;
		
		m_fWeaponAngle = 0.0f;
		
		m_fWeaponScale = 1.0f;
		
		m_fRecoilTarget = 0.0f;
		
		m_fRecoil = 0.0f;
		
		// setup link offset
		if ( m_LinkTarget != null )
		{
			// The offset is taken only here, so the raccoon keeps this distance from the target as
			// the target moves.
			m_vLinkOffset = m_vBasePos - m_LinkTarget.GetPosition();
		}
	}

	public override bool Update( float fTimeStep )
	{
		// When the shared enemy update returns false, this returns false too and nothing below
		// runs.
		if ( !m_Enemy.InternalUpdate(fTimeStep) ) { return false; }
		
		if ( m_Enemy.GetState() == EnemyState.Active )
		{
			// link update
			if ( m_LinkTarget != null )
			{
				m_vBasePos = m_LinkTarget.GetPosition() + m_vLinkOffset;
				
				m_vPos.fX = m_vBasePos.fX;
				m_vPos.fY = m_vBasePos.fY;
			}
	
			// racoon state
			switch ( m_eRacoonState )
			{
				// idle - look for a player
				case ERaccoonState.Idle:
				{
					CPlayerEntity pPlayer = m_Manager.GetNearestPlayer( m_vPos );
					bool bShootTarget = false;
					if ( pPlayer.IsActive() )
					{
						SVector2D vPlayerPos = pPlayer.GetPosition();
						// The player must be within 48 px above or below, and then within 640 px
						// ahead on the facing side; a player directly behind never triggers a
						// shot.
						if ( vPlayerPos.fY > m_vPos.fY-g_fRaccoonShootYThreshold && vPlayerPos.fY < m_vPos.fY+g_fRaccoonShootYThreshold )
						{
							float fDX = vPlayerPos.fX - m_vPos.fX;
							if ( CMath.FAbs(fDX) < g_fRaccoonShootMaxXDist && m_fDirection*fDX > 0.0f )
							{
								bShootTarget = true;
							}
						}
					}
					if ( bShootTarget )
					{
						m_eRacoonState = ERaccoonState.Acquired;
						m_Enemy.m_fStateTimer = 1.0f;
					}
				}
				break;
				
				// target acquired
				case ERaccoonState.Acquired:
				{
					// A timer of 1.0 drained at 3 per second gives about a third of a second of
					// aiming, while the angle reaches 1 in a quarter second.
					m_Enemy.m_fStateTimer -= fTimeStep*3.0f;
					m_fWeaponAngle = CMath.Min( 1.0f, m_fWeaponAngle + fTimeStep*4.0f );
					if ( m_Enemy.m_fStateTimer <= 0.0f )
					{
						m_eRacoonState = ERaccoonState.Shooting;
						m_Enemy.m_fStateTimer = 3.0f;
					}
				}
				break;
			
				// shooting - fire 3 shots
				case ERaccoonState.Shooting:
				{
					// work out where in oscilation cycle we were last frame
					float fPrevCycle = CMath.FMod( m_Enemy.m_fStateTimer, 1.0f );
				
					// move timer forwards
					m_Enemy.m_fStateTimer -= fTimeStep*5.0f;
					
					// work out where we are now
					float fNowCycle = CMath.FMod( m_Enemy.m_fStateTimer, 1.0f );
					
					// work out pistol scale
					if ( fNowCycle > 0.3f )
					{
						// 'reloadingl', 
						float fT = (fNowCycle-0.3f)/0.7f;
						// The timer starts at 3.0 and falls 5 per second, so shooting lasts 0.6 s
						// over three unit cycles whose fraction counts down from near 1 to 0; from
						// 1 down to 0.3, fT falls from 1 to 0 and the pistol shrinks from full
						// size to 0.6.
						m_fWeaponScale = 0.6f + CMath.SmoothStep(fT)*0.4f;
					}
					else
					{
						float fT = 1.0f - fNowCycle/0.3f;
						m_fWeaponScale = 0.6f + CMath.SmoothStep(fT)*0.4f;
						// Below 0.3 the pistol grows back to full size, while this sine adds a
						// bump that peaks at +0.25 when the cycle is 0.15.
						m_fWeaponScale += CMath.Sin(fT*CMath.Pi()) * 0.25f;
					}
					
					// see if we crossed the firing line
					if ( fNowCycle<0.25f && fPrevCycle>=0.25f )
					{
						// A shot fires only when the fraction passes 0.25 downward between frames,
						// at timer values 2.25, 1.25 and 0.25, giving three shots.
						CGameSounds.Play(EGameSound.Peashooter,1.0f,1.0f);
					
						// starting point
						SVector2D vSpawnPos = m_vPos + new SVector2D( 0.0f, -40.0f );
						
						// direction
						SVector2D vDir = new SVector2D(425.0f*m_fDirection,0.0f);
						
						// spawn peashootershot
						new CProjectileEntity( m_Manager, EProjectileType.Peashooter, vSpawnPos, vDir, this );
						
						// apply recoil
						m_fRecoilTarget += 0.333f;
					}
					
					// time to go?
					if ( m_Enemy.m_fStateTimer <= 0.0f )
					{
						// The cooldown timer of 1.0 drains at half a unit per second, so it lasts
						// two seconds.
						m_eRacoonState = ERaccoonState.Cooldown;
						m_Enemy.m_fStateTimer = 1.0f;
					}				
				}
				break;			
				
				// cooldown - return to rest
				case ERaccoonState.Cooldown:
				{
					m_Enemy.m_fStateTimer -= fTimeStep*(1.0f/2.0f);
					// The pistol lowers fully within a quarter second.
					m_fWeaponAngle = CMath.Max( 0.0f, m_fWeaponAngle - fTimeStep*4.0f );
					if ( m_Enemy.m_fStateTimer <= 0.0f )
					{
						m_eRacoonState = ERaccoonState.Idle;
						m_Enemy.m_fStateTimer = 0.0f;
					}
					
					// As the timer falls from 1 to 0, the recoil target eases to 0, sliding the
					// raccoon back to its base position.
					m_fRecoilTarget = CMath.SmoothStep(m_Enemy.m_fStateTimer);
				}
				break;
			}
			
			// calc recoil
			m_fRecoil = CMath.Lerp( m_fRecoil, m_fRecoilTarget, fTimeStep*20.0f );
			
			// apply to position
			m_vPos = m_vBasePos;
			// m_fRecoil chases its target by a factor of 20 times the time step; the push runs
			// against the facing, so a recoil of 1 while facing +1 moves X by -32.
			m_vPos.fX += -m_fRecoil*m_fDirection*g_fTotalRecoil;
			
			// player collision tests
			EPlayerEnemyCollision ePECol = m_Manager.GetPlayer().EnemyCollisionTest( this, true, true );
			// Only these two results kill the raccoon in this method.
			if ( ePECol==EPlayerEnemyCollision.KillJumpOn || ePECol==EPlayerEnemyCollision.KillInvuln )
			{
				m_Enemy.SetDead(false);
			}
			
			// The second player is tested only if the first player's hit did not already start the
			// death.
			if ( m_Enemy.GetState()!=EnemyState.Dying && m_Manager.GetSecondPlayer() != null )
			{
				ePECol = m_Manager.GetSecondPlayer().EnemyCollisionTest( this, true, true );
				if ( ePECol==EPlayerEnemyCollision.KillJumpOn || ePECol==EPlayerEnemyCollision.KillInvuln )
				{
					m_Enemy.SetDead(false);
				}
			}		
		}
		
		return true;
	}

	public override void Render()
	{
		// setup
		CRenderBuffer pBuf = m_Manager.GetSceneRenderBuffer(0);
		// Each parented transform below is set relative to its parent, so xBase's position, flip
		// and death spin carry to every part.
		CXForm2D xBase = CXForm2D.GetTempInstance();
		CXForm2D xChest = CXForm2D.GetTempInstance();
		CXForm2D xResult = CXForm2D.GetTempInstance();
		CXForm2D xBackArm = CXForm2D.GetTempInstance();
		CXForm2D xWeaponLocXF = CXForm2D.GetTempInstance();
		CXForm2D xWeaponXForm = CXForm2D.GetTempInstance();
		CXForm2D xBushXForm = CXForm2D.GetTempInstance();
		
		// get blinker
		bool bBlinking = m_Enemy.m_xBlinker.Blink();
		
		// work out stuff
		float fBushAngle = CMath.Sin( GetAbsoluteTime() * 4.0f ) * 10.0f;
		// Blinking freezes the chest bob at zero; the next lines blend toward the aiming pose, so
		// at angle 1 the chest sits at -4 and the tail tilts a further -25.
		float fChestBobble = bBlinking ? 0.0f : CMath.Sin( GetAbsoluteTime() * 2.5f ) * 4.0f;
		float fBackBobble = CMath.Sin( GetAbsoluteTime() * 3.0f ) * 10.0f;
		fChestBobble = CMath.Lerp( fChestBobble, -4.0f, m_fWeaponAngle );
		fBushAngle += m_fWeaponAngle * -25.0f;
		// At angle 0, SmoothStep(1) gives a pistol arm angle of -25 plus bob and a 15 px drop; at
		// angle 1 both are 0.
		float fPistolAngle = CMath.Lerp( 0.0f, -25.0f+fBackBobble, CMath.SmoothStep(1.0f-m_fWeaponAngle) );
		float fPistolYOffset = CMath.SmoothStep(1.0f-m_fWeaponAngle) * 15.0f;

		// work out breathing
		float fBreath = CMath.Sin( GetAbsoluteTime() * 4.0f ) * 0.045f;
		// Breathing stretches X and squashes Y in opposition, by up to 4.5%.
		float fBreathScaleX = 1.0f + fBreath;
		float fBreathScaleY = 1.0f - fBreath;		
		
		// racoon base
		xBase.Set( m_Enemy.m_fDeathSpin, -m_fDirection, 1.0f, m_vPos.fX, m_vPos.fY - g_fRaccoonHalfHeight, 0.0f, null );
		
		// chest / left arm
		xChest.Set( 0.0f, fBreathScaleX, fBreathScaleY, 0.0f, g_fRaccoonHalfHeight, 0.0f, xBase );
		
		// wagging bush
		xBushXForm.Set( fBushAngle, 1.0f, 1.0f, 26.0f, 10.0f, 0.0f, xBase );

		// chest bobble
		xResult.Set( 0.0f, 1.0f, 1.0f, fChestBobble-12.0f, -59.0f, 0.0f, xChest );
		
		// back arm
		xBackArm.Set( fPistolAngle, 1.0f, 1.0f, -26.0f, g_fRaccoonHalfHeight - fBreathScaleY*(g_fRaccoonHalfHeight-fPistolYOffset+3.0f), 0.0f, xBase );
		
		// weapon location
		xWeaponLocXF.Set( 0.0f, m_fWeaponScale, 1.0f, 12.0f, -7.0f, 0.0f, xBackArm );
		
		// front arm
		xWeaponXForm.Set( -15.0f+fBackBobble*0.65f, 1.0f, 1.0f, 12.0f, g_fRaccoonHalfHeight - fBreathScaleY*(g_fRaccoonHalfHeight+5.0f), 0.0f, xBase );		

		// Parts are drawn as back arm, tail, body, pistol, front arm and eyes, all with the enemy
		// tint at the same enemy depth.
		pBuf.DrawSprite( xBackArm, m_xSprites.Get((int)ERaccoonSprite.FrontArm), m_Enemy.m_uCol, EntityDepth.Enemy );
		pBuf.DrawSprite( xBushXForm, m_xSprites.Get((int)ERaccoonSprite.Tail), m_Enemy.m_uCol, EntityDepth.Enemy );
		pBuf.DrawSprite( xChest, m_xSprites.Get((int)ERaccoonSprite.Body), m_Enemy.m_uCol, EntityDepth.Enemy );
		pBuf.DrawSprite( xWeaponLocXF, m_xSprites.Get((int)ERaccoonSprite.Peashooter), m_Enemy.m_uCol, EntityDepth.Enemy );
		pBuf.DrawSprite( xWeaponXForm, m_xSprites.Get((int)ERaccoonSprite.Arm), m_Enemy.m_uCol, EntityDepth.Enemy );
		ERaccoonSprite eEyes = (bBlinking) ? ERaccoonSprite.BlinkEyes : ERaccoonSprite.Eyes;
		pBuf.DrawSprite( xResult, m_xSprites.Get((int)eEyes), m_Enemy.m_uCol, EntityDepth.Enemy );
	}

}

} // namespace LittleAcornsXNA
