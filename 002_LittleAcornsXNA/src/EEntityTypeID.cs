/*
 * Numbers the kinds of entity from 0 to 48, with each value written beside its name. Inserting a
 * member renumbers all later ones and makes those side notes wrong.
 */
namespace LittleAcornsXNA
{
    public enum EEntityTypeID
    {
        SpawnPoint,            // 0
        Marker,                // 1
        /// <summary>
        /// PickupAcorn through PickupSuperJump equal EPickup's first nine values plus 2. PickupTime
        /// breaks that pattern, sitting at 22 rather than 11.
        /// </summary>
        PickupAcorn,           // 2
        PickupFruit1,          // 3
        PickupFruit2,          // 4
        PickupFruit3,          // 5
        PickupFruit4,          // 6
        PickupFruit5,          // 7
        PickupSpeed,           // 8
        PickupInvincibility,   // 9
        PickupSuperJump,       // 10
        MovingPlatform,        // 11
        Exit,                  // 12
        GrapplePoint,          // 13
        EnemyBee,              // 14
        EnemySpider,           // 15
        EnemyHedgehog,         // 16
        EnemyBird,             // 17
        EnemyBat,              // 18
        EnemyRaccoon,          // 19
        EnemyGhost,            // 20
        TextLabel,             // 21
        PickupTime,            // 22
        Water,                 // 23
        Boss1,                 // 24
        Boss2,                 // 25
        Boss3,                 // 26
        Boss4,                 // 27
        Spring,                // 28
        Signpost,              // 29
        BabySquirrel,          // 30
        Ice,                   // 31
        EnemyCaterpillar,      // 32
        EnemyCactus,           // 33
        EnemyFish,             // 34
        /// <summary>
        /// Removing this entry would shift every later value down by one.
        /// </summary>
        EnemyUnused,           // 35
        EnemyConkerRaccoon,    // 36
        ArrowSign,             // 37
        EnemyCroc,             // 38
        EnemyMole,             // 39
        EnemyWreckingBall,     // 40
        Cannon,                // 41
        Portal,                // 42
        EnemyFrog,             // 43
        EnemyConker,           // 44
        DissolvingPlatform,    // 45
        DestructableBlock,     // 46
        ToggleBlock,           // 47
        Projectile,            // 48
        
        /// <summary>
        /// Equals 49, one past Projectile.
        /// </summary>
        Count,
    }
}
