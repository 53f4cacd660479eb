/*
 * Texture slots for entities in groups: player, pickups and glows, level objects, conker, cannon
 * and portal, ropes, and enemies including three bosses. Count equals 49.
 */
namespace LittleAcornsXNA
{
    public enum EEntityTexture
    {
        Player,
        PlayerAccessories,
        PlayerExitMask,
        SecondPlayer,
        
        Pickups,
        Glow,
        PowerupGlow,
        
        MovingPlatform,
        Exit,
        ExitSwirl,
        Grapplepoint,
        Projectiles,
        SeasonalParticles,
        EntityParticles,
        Water,
        SignpostGhost,
        GhostlyEffect,
        BabySquirrel,
        Ice,
        Spring,
        PathGroove,
        Fragments,
        FragmentsBrown,

        ArrowSign,

        Conker,
        Cannon,
        Portal,

        /// <summary>
        /// The plain rope, then one texture per rope item in ECustomizeElement, in the same order.
        /// </summary>
        Rope,
        RopePink,
        RopeSnake,
        RopeRainbow,
        RopeBling,
        RopeRetro,
        RopeMech,
        RopePirate,

        EnemySpider,
        EnemyBee,
        EnemyBird,
        EnemyBat,
        /// <summary>
        /// The conker raccoon entity draws its sprites from this texture.
        /// </summary>
        EnemyRaccoon,
        EnemyHedgehog,
        EnemyCaterpillar,
        EnemyFish,
        EnemyCroc,
        EnemyWreckingBall,
        EnemyMole,
        EnemyBossBee,
        EnemyBossBat,
        EnemyBossSpider,

        Count
    }
}
