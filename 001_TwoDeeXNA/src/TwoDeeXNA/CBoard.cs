/*
 * Summary of one requested leaderboard: its name and definition, total size, and paging flags.
 */
namespace TwoDeeXNA
{
    public class CBoard
    {
        public string ID;
        public int entryCount;

        public bool bCanPageUp;
        public bool bCanPageDown;
        public CBoardDef boardDef;

        public CBoard()
        {
        }
    }
}
