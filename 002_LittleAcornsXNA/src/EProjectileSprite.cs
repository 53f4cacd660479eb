/*
 * Projectile sprites are the peashooter shot and bird egg; Count equals two.
 */
namespace LittleAcornsXNA
{
    public enum EProjectileSprite
    {
        PeaShooter,
        BirdEgg,

        Count
    }
}
