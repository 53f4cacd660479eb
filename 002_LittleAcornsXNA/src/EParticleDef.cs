/*
 * Particle effect definitions, from power-up and poison to splashes, snow spray and dirt. Count
 * equals eighteen.
 */
namespace LittleAcornsXNA
{
    public enum EParticleDef
    {
        PowerUp,
        Poison,
        PoisonSmall,
        LandingDust,
        Dust,
        Toggle,
        EnemyKill,
        ShotImpact,
        Acorn,
        Fruit,
        Baby,
        HUDPopup,
        ProgTreeStars,
        SmallSplash,
        BigSplashA,       
        BigSplashB,
        SnowSpray,
        DirtFragments,

        Count
    }
}
