/*
 * Ways a level can be failed: dead, drowned, boss won and time up.
 */
namespace LittleAcornsXNA
{
    public enum EFailure
    {
        Dead,
        Drowned,
        BossWon,
        TimeUp,
    };
}
