/*
 * One leaderboard row: display rank as text, gamer tag and rating; the two-argument constructor
 * sets the rank to "1".
 */
namespace TwoDeeXNA
{
    public class CBoardEntry
    {
        public string Ranking;
        public string ID;
        public long Value;

        public CBoardEntry()
        {
        }

        public CBoardEntry(string ID, long Value)
        {
            this.Ranking = "1";

            this.ID = ID;
            this.Value = Value;
        }
    }
}
