/*
 * Results of a player–enemy test; the raccoon treats both Kill values as kills.
 */
namespace LittleAcornsXNA
{
    public enum EPlayerEnemyCollision
    {
        None,
        KillJumpOn,
        KillInvuln,
        PlayerDamaged
    };
}
