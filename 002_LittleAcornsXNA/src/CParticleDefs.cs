using TwoDeeXNA;

namespace LittleAcornsXNA
{
	/// <summary>
	/// Fills the shared particle emitter definitions that CEntityManager keeps, one per
	/// EParticleDef. Each Init starts from SParticleEmitterDef.SetDefaults and changes only what
	/// differs. The entity particle sheet has 16 cells of 32x32: 0-3 dust puffs, 4-7 stars,
	/// 8-11 droplets and flakes, 12-15 splats. The brown rubble sheet has 8 fragment cells.
	/// Emitters that are fired once (CParticleEmitterEntity, Trigger) are bursts, and must spawn
	/// no more than iMaxParticles; emitters driven by SetSpawnRateScale spawn continuously.
	/// Only the definitions used inside a level collide with the tile map, since the HUD and
	/// progress tree emitters run without one.
	/// </summary>
	public class CParticleDefs
	{
		//=====================================================================
		// Continuous dirt thrown up by a burrowing mole.
		public static void InitDirtFragmentParticles( ref SParticleEmitterDef def, CSpriteSheet pSprites )
		{
			def.SetDefaults();
			def.pSprites = pSprites;
			def.iMaxParticles = 30;
			def.iSpawnRate = 20;
			def.bBurst = false;
			def.fEmitterWidth = 24;
			def.fEmitterHeight = 8;
			def.fVelocity = 120.0f;
			def.vConstantVelocity = new SVector2D( 0, -250 );
			def.fGravity = 900.0f;
			def.iSpriteFirstFrame = 0;
			def.iSpriteNumFrames = 8;
			def.fZBias = 9.5f;
			def.fLife = 0.8f;
			def.fStartSize = 0.75f;
			def.fEndSize = 0.5f;
		}

		//=====================================================================
		// Ring of stars when the player picks up an acorn.
		public static void InitAcornParticles( ref SParticleEmitterDef def, CSpriteSheet pSprites )
		{
			def.SetDefaults();
			def.pSprites = pSprites;
			def.iMaxParticles = 12;
			def.iSpawnRate = 12;
			def.bBurst = true;
			def.bEmitterEvenSpread = true;
			def.fEmitterWidth = 32;
			def.fEmitterHeight = 32;
			def.fVelocity = 150.0f;
			def.fVelocityVariation = 0.25f;
			def.iSpriteFirstFrame = 4;
			def.iSpriteNumFrames = 4;
			def.fZBias = 7.0f;
			def.fLife = 0.6f;
			def.fStartSize = 0.75f;
			def.fEndSize = 0.25f;
		}

		//=====================================================================
		// Puffs spreading sideways from the feet on landing.
		public static void InitDustParticles( ref SParticleEmitterDef def, CSpriteSheet pSprites )
		{
			def.SetDefaults();
			def.pSprites = pSprites;
			def.iMaxParticles = 8;
			def.iSpawnRate = 8;
			def.bBurst = true;
			def.bEmitterEvenSpread = true;
			def.fEmitterWidth = 40;
			def.fEmitterHeight = 0;
			def.fVelocity = 80.0f;
			def.vConstantVelocity = new SVector2D( 0, -20 );
			def.iSpriteFirstFrame = 0;
			def.iSpriteNumFrames = 4;
			def.fLife = 0.5f;
			def.fStartSize = 0.5f;
			def.fEndSize = 1.0f;
			def.fRotVel = 90.0f;
		}

		//=====================================================================
		// Continuous spray kicked up while sliding on snow; the player sets the X drift.
		public static void InitSnowParticles( ref SParticleEmitterDef def, CSpriteSheet pSprites )
		{
			def.SetDefaults();
			def.pSprites = pSprites;
			def.iMaxParticles = 40;
			def.iSpawnRate = 40;
			def.bBurst = false;
			def.fEmitterWidth = 16;
			def.fEmitterHeight = 8;
			def.fVelocity = 60.0f;
			def.vConstantVelocity = new SVector2D( 0, -150 );
			def.fGravity = 500.0f;
			def.iSpriteFirstFrame = 8;
			def.iSpriteNumFrames = 4;
			def.fLife = 0.5f;
			def.fStartSize = 0.6f;
			def.fEndSize = 0.3f;
		}

		//=====================================================================
		// Continuous sparkles around the player while a power-up lasts (also the cannon trail).
		public static void InitPowerUpParticles( ref SParticleEmitterDef def, CSpriteSheet pSprites )
		{
			def.SetDefaults();
			def.pSprites = pSprites;
			def.iMaxParticles = 30;
			def.iSpawnRate = 20;
			def.bBurst = false;
			def.fEmitterWidth = 48;
			def.fEmitterHeight = 48;
			def.fVelocity = 30.0f;
			def.vConstantVelocity = new SVector2D( 0, -40 );
			def.iSpriteFirstFrame = 4;
			def.iSpriteNumFrames = 4;
			def.fZBias = 7.0f;
			def.fLife = 0.8f;
			def.fStartSize = 0.6f;
			def.fEndSize = 0.1f;
		}

		//=====================================================================
		// Burst of stars behind a HUD popup message (drawn in the 2D buffer).
		public static void InitHUDParticles( ref SParticleEmitterDef def, CSpriteSheet pSprites )
		{
			def.SetDefaults();
			def.pSprites = pSprites;
			def.iMaxParticles = 24;
			def.iSpawnRate = 24;
			def.bBurst = true;
			def.bEmitterEvenSpread = true;
			def.fEmitterWidth = 64;
			def.fEmitterHeight = 32;
			def.fVelocity = 300.0f;
			def.fVelocityVariation = 0.4f;
			def.iSpriteFirstFrame = 4;
			def.iSpriteNumFrames = 4;
			def.fLife = 0.75f;
			def.fStartSize = 1.0f;
			def.fEndSize = 0.25f;
		}

		//=====================================================================
		// Small splat where a poison projectile lands.
		public static void InitPoisonParticles( ref SParticleEmitterDef def, CSpriteSheet pSprites )
		{
			def.SetDefaults();
			def.pSprites = pSprites;
			def.iMaxParticles = 8;
			def.iSpawnRate = 8;
			def.bBurst = true;
			def.fEmitterWidth = 16;
			def.fEmitterHeight = 16;
			def.fVelocity = 120.0f;
			def.fGravity = 400.0f;
			def.iSpriteFirstFrame = 12;
			def.iSpriteNumFrames = 4;
			def.fLife = 0.4f;
			def.fStartSize = 0.6f;
			def.fEndSize = 0.3f;
		}

		//=====================================================================
		// Larger splat, for a poisoned player or enemy.
		public static void InitSplatParticles( ref SParticleEmitterDef def, CSpriteSheet pSprites )
		{
			def.SetDefaults();
			def.pSprites = pSprites;
			def.iMaxParticles = 16;
			def.iSpawnRate = 16;
			def.bBurst = true;
			def.fEmitterWidth = 32;
			def.fEmitterHeight = 32;
			def.fVelocity = 200.0f;
			def.fGravity = 600.0f;
			def.iSpriteFirstFrame = 12;
			def.iSpriteNumFrames = 4;
			def.fLife = 0.6f;
			def.fStartSize = 0.8f;
			def.fEndSize = 0.4f;
			def.bParticlesOverTilemap = true;
		}

		//=====================================================================
		// Ring of stars where an enemy is killed.
		public static void InitKillParticles( ref SParticleEmitterDef def, CSpriteSheet pSprites )
		{
			def.SetDefaults();
			def.pSprites = pSprites;
			def.iMaxParticles = 16;
			def.iSpawnRate = 16;
			def.bBurst = true;
			def.bEmitterEvenSpread = true;
			def.fEmitterWidth = 48;
			def.fEmitterHeight = 48;
			def.fVelocity = 250.0f;
			def.fVelocityVariation = 0.3f;
			def.iSpriteFirstFrame = 4;
			def.iSpriteNumFrames = 4;
			def.fLife = 0.5f;
			def.fStartSize = 1.0f;
			def.fEndSize = 0.25f;
			def.bParticlesOverTilemap = true;
		}

		//=====================================================================
		// Stars as a toggle block switches off.
		public static void InitToggleParticles( ref SParticleEmitterDef def, CSpriteSheet pSprites )
		{
			def.SetDefaults();
			def.pSprites = pSprites;
			def.iMaxParticles = 12;
			def.iSpawnRate = 12;
			def.bBurst = true;
			def.bEmitterEvenSpread = true;
			def.fEmitterWidth = 64;
			def.fEmitterHeight = 48;
			def.fVelocity = 100.0f;
			def.iSpriteFirstFrame = 4;
			def.iSpriteNumFrames = 4;
			def.fLife = 0.5f;
			def.fStartSize = 0.75f;
			def.fEndSize = 0.25f;
			def.bParticlesOverTilemap = true;
		}

		//=====================================================================
		// Dust cloud left where a destructable block breaks.
		public static void InitBreakDustParticles( ref SParticleEmitterDef def, CSpriteSheet pSprites )
		{
			def.SetDefaults();
			def.pSprites = pSprites;
			def.iMaxParticles = 12;
			def.iSpawnRate = 12;
			def.bBurst = true;
			def.fEmitterWidth = 64;
			def.fEmitterHeight = 48;
			def.fVelocity = 60.0f;
			def.vConstantVelocity = new SVector2D( 0, -30 );
			def.iSpriteFirstFrame = 0;
			def.iSpriteNumFrames = 4;
			def.fLife = 0.8f;
			def.fStartSize = 1.0f;
			def.fEndSize = 1.5f;
			def.fRotVel = 90.0f;
			def.bParticlesOverTilemap = true;
		}

		//=====================================================================
		// Ring of stars when fruit is picked up.
		public static void InitFruitParticles( ref SParticleEmitterDef def, CSpriteSheet pSprites )
		{
			def.SetDefaults();
			def.pSprites = pSprites;
			def.iMaxParticles = 20;
			def.iSpawnRate = 20;
			def.bBurst = true;
			def.bEmitterEvenSpread = true;
			def.fEmitterWidth = 48;
			def.fEmitterHeight = 48;
			def.fVelocity = 200.0f;
			def.fVelocityVariation = 0.25f;
			def.iSpriteFirstFrame = 4;
			def.iSpriteNumFrames = 4;
			def.fLife = 0.7f;
			def.fStartSize = 1.0f;
			def.fEndSize = 0.25f;
			def.bParticlesOverTilemap = true;
		}

		//=====================================================================
		// Stars rising when a baby squirrel is caught.
		public static void InitBabyParticles( ref SParticleEmitterDef def, CSpriteSheet pSprites )
		{
			def.SetDefaults();
			def.pSprites = pSprites;
			def.iMaxParticles = 20;
			def.iSpawnRate = 20;
			def.bBurst = true;
			def.bEmitterEvenSpread = true;
			def.fEmitterWidth = 48;
			def.fEmitterHeight = 48;
			def.fVelocity = 180.0f;
			def.vConstantVelocity = new SVector2D( 0, -60 );
			def.iSpriteFirstFrame = 4;
			def.iSpriteNumFrames = 4;
			def.fLife = 0.8f;
			def.fStartSize = 1.0f;
			def.fEndSize = 0.25f;
			def.bParticlesOverTilemap = true;
		}

		//=====================================================================
		// Celebration stars on the progress tree screen (drawn in the 2D buffer, fired again
		// for each score line, so the pool holds two bursts).
		public static void InitProgTreeParticles( ref SParticleEmitterDef def, CSpriteSheet pSprites )
		{
			def.SetDefaults();
			def.pSprites = pSprites;
			def.iMaxParticles = 24;
			def.iSpawnRate = 12;
			def.bBurst = true;
			def.fEmitterWidth = 64;
			def.fEmitterHeight = 16;
			def.fVelocity = 250.0f;
			def.vConstantVelocity = new SVector2D( 0, -150 );
			def.fGravity = 400.0f;
			def.iSpriteFirstFrame = 4;
			def.iSpriteNumFrames = 4;
			def.fLife = 1.0f;
			def.fStartSize = 1.0f;
			def.fEndSize = 0.25f;
		}

		//=====================================================================
		// Droplets thrown up where something small hits the water.
		public static void InitSmallSplashParticles( ref SParticleEmitterDef def, CSpriteSheet pSprites )
		{
			def.SetDefaults();
			def.pSprites = pSprites;
			def.iMaxParticles = 10;
			def.iSpawnRate = 10;
			def.bBurst = true;
			def.fEmitterWidth = 24;
			def.fEmitterHeight = 8;
			def.fVelocity = 100.0f;
			def.vConstantVelocity = new SVector2D( 0, -250 );
			def.fGravity = 900.0f;
			def.iSpriteFirstFrame = 8;
			def.iSpriteNumFrames = 4;
			def.bVelOrient = true;
			def.fLife = 0.6f;
			def.fStartSize = 0.6f;
			def.fEndSize = 0.3f;
		}

		//=====================================================================
		// Tall column of droplets when the player falls into water.
		public static void InitBigSplashAParticles( ref SParticleEmitterDef def, CSpriteSheet pSprites )
		{
			def.SetDefaults();
			def.pSprites = pSprites;
			def.iMaxParticles = 20;
			def.iSpawnRate = 20;
			def.bBurst = true;
			def.fEmitterWidth = 64;
			def.fEmitterHeight = 8;
			def.fVelocity = 150.0f;
			def.vConstantVelocity = new SVector2D( 0, -400 );
			def.fGravity = 900.0f;
			def.iSpriteFirstFrame = 8;
			def.iSpriteNumFrames = 4;
			def.bVelOrient = true;
			def.fLife = 0.8f;
			def.fStartSize = 0.8f;
			def.fEndSize = 0.4f;
		}

		//=====================================================================
		// Low spray spreading along the surface with the big splash.
		public static void InitBigSplashBParticles( ref SParticleEmitterDef def, CSpriteSheet pSprites )
		{
			def.SetDefaults();
			def.pSprites = pSprites;
			def.iMaxParticles = 16;
			def.iSpawnRate = 16;
			def.bBurst = true;
			def.bEmitterEvenSpread = true;
			def.fEmitterWidth = 96;
			def.fEmitterHeight = 0;
			def.fVelocity = 120.0f;
			def.vConstantVelocity = new SVector2D( 0, -100 );
			def.iSpriteFirstFrame = 0;
			def.iSpriteNumFrames = 4;
			def.fLife = 0.6f;
			def.fStartSize = 0.75f;
			def.fEndSize = 1.25f;
		}
	}
}
