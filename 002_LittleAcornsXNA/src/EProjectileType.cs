/*
 * Projectile kinds, Peashooter 0 and BirdEgg 1, matching EProjectileSprite's order.
 */
namespace LittleAcornsXNA
{
    public enum EProjectileType
    {
        Peashooter,
        BirdEgg        
    }
}
