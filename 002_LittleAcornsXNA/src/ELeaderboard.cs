/*
 * Total acorns plus a time board per year; NUM_LEADERBOARDS is five.
 */
namespace LittleAcornsXNA
{
    public enum ELeaderboard
    {
        TotalAcorns,
        Year1Time,
        Year2Time,
        Year3Time,
        Year4Time,
        NUM_LEADERBOARDS
    }
}
