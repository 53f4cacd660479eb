/*
 * Draw-depth constants passed to DrawSprite for each entity kind. Pickups linked to enemies use
 * 10.5 and HUD-flying pickups use -0.5 alongside these.
 */
namespace LittleAcornsXNA {
public class EntityDepth {
    public const float Exit = 18;
    public const float MovingPlatformPath = 17;
    public const float SignGhost = 16;
    public const float Pickup = 15;
    public const float PlayerRope = 12.5f;
    public const float Enemy = 10;
    public const float Projectile = 9;
    public const float Spring = 8.5f;
    public const float Player = 8;
    public const float MovingPlatform = 7;
    public const float OverlaidEnemy = -0.5f;
    public const float GrapplePoint = -1;
}
}
