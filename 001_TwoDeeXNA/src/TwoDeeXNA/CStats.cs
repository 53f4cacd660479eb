/*
 * Wraps XNA GamerServices leaderboards and achievements behind static calls that report through
 * shared flags: busy, last-operation success and the last exception. Initialize fills the
 * name-to-board table that score writes and reads look up. Achievement awards and leaderboard
 * reads are asynchronous: the Begin call sets busy, and the callback clears it and records
 * success, with LogError overriding success if the End call throws. A completed read fills the
 * current CBoard summary and rebuilds the shared entry list returned by GetLastRequestData.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;


namespace TwoDeeXNA
{
    /// <summary>
    /// Reads leaderboards with LeaderboardReader and awards achievements
    /// for the first signed-in gamer.
    /// </summary>
    public class CStats
    {
        /// <summary>
        /// Holds the reader from the most recent completed read.
        /// </summary>
        protected static LeaderboardReader s_LeaderboardReader = null;

        /// <summary>
        /// Set only through SetAuth and Shutdown; it gates RequestLeaderboardEntries but not the
        /// report methods.
        /// </summary>
        protected static bool s_bIsAuthenticated;
        protected static bool s_bIsBusy;
        protected static bool s_bLastOpSucceeded;
        protected static Exception s_LastOpException;
        protected static Dictionary<string, CBoardDef> s_BoardDefinitions;

        /// <summary>
        /// Created on the first completed read, then cleared and refilled in place, so a reference
        /// taken from GetLastRequestData reflects later reads.
        /// </summary>
        private static List<CBoardEntry> s_EntryList;
        private static CBoard s_BoardData;

        public static Exception GetLastOpException()
        {
            return s_LastOpException;
        }

        public static void SetAuth(bool value)
        {
            s_bIsAuthenticated = value;
        }

        /// <summary>
        /// Records a failure: stores the exception, clears busy and marks the last operation as
        /// failed.
        /// </summary>
        public static void LogError(string message, Exception e)
        {
            s_LastOpException = e;
            s_bIsBusy = false;
            s_bLastOpSucceeded = false;
        }

        /// <summary>
        /// Must run before any score write or read. Until then the table is null, so the lookups
        /// throw and those calls fail through LogError.
        /// </summary>
        public static void Initialize()
        {
            s_BoardDefinitions = new Dictionary<string, CBoardDef>();

            s_BoardDefinitions.Add("TotalAcorns", new CBoardDef(LeaderboardKey.BestScoreLifeTime, 0));
            s_BoardDefinitions.Add("Year1Time", new CBoardDef(LeaderboardKey.BestTimeLifeTime, 1));
            s_BoardDefinitions.Add("Year2Time", new CBoardDef(LeaderboardKey.BestTimeLifeTime, 2));
            s_BoardDefinitions.Add("Year3Time", new CBoardDef(LeaderboardKey.BestTimeLifeTime, 3));
            s_BoardDefinitions.Add("Year4Time", new CBoardDef(LeaderboardKey.BestTimeLifeTime, 4));
        }

        public static void Shutdown()
        {
            s_bIsAuthenticated = false;
        }

        public static bool IsAuthenticated()
        {
            return s_bIsAuthenticated;
        }

        public static bool IsBusy()
        {
            return s_bIsBusy;
        }

        public static bool LastOperationSucceeded()
        {
            return s_bLastOpSucceeded;
        }

        protected static void ReportAchievementCallback(IAsyncResult r)
        {
            // Success is set before EndAwardAchievement; if that call throws, LogError turns it
            // back to false.
            s_bIsBusy = false;
            s_bLastOpSucceeded = true;
            try
            {
                SignedInGamer gamer =
                    Gamer.SignedInGamers[PlayerIndex.One];
                gamer.EndAwardAchievement(r);
            }
            catch (System.Exception e)
            {
                LogError("ReportAchievementCallback", e);
            }
        }

        public static bool ReportAchievementProgress(string szID, int iPercent)
        {
            // Both flags are reset first, and busy goes true just before BeginAwardAchievement.
            // The return value is true when the award was started and false when anything in the
            // try threw.
            s_bIsBusy = false;
            s_bLastOpSucceeded = false;
            try
            {
                SignedInGamer gamer =
                   Gamer.SignedInGamers[PlayerIndex.One];

                s_bIsBusy = true;

                gamer.BeginAwardAchievement(szID,
                    new AsyncCallback(ReportAchievementCallback), null);
            }
            catch (System.Exception e)
            {
                LogError("CStats.ReportAchievementProgress(" + szID + ")", e);
            }

            return s_bIsBusy;
        }

        /// <summary>
        /// Writes iScore to the board that s_BoardDefinitions names for szID, as player one. The
        /// leaderboard writer posts at once, so busy stays false and success is known on return;
        /// returns true only when the rating was written.
        /// </summary>
        public static bool ReportLeaderboardScore(string szID, int iScore)
        {
            s_bIsBusy = false;
            s_bLastOpSucceeded = false;
            try
            {
                SignedInGamer gamer =
                   Gamer.SignedInGamers[PlayerIndex.One];

                CBoardDef boardDef = s_BoardDefinitions[szID];
                LeaderboardIdentity id =
                    LeaderboardIdentity.Create(boardDef.Key, boardDef.GameMode);

                gamer.LeaderboardWriter.GetLeaderboard(id).Rating = iScore;

                s_bLastOpSucceeded = true;
            }
            catch (System.Exception e)
            {
                // Also catches a missing gamer or an unknown board name.
                LogError("CStats.ReportLeaderboardScore(" + szID + ")", e);
            }

            return s_bLastOpSucceeded;
        }

        public static void RequestLeaderboardEntries(string szLeaderboardID, int index, int count)
        {
            s_bIsBusy = false;
            s_bLastOpSucceeded = false;

            // When not authenticated, the request does nothing: busy and success stay false and no
            // exception is recorded.
            if (IsAuthenticated())
            {
                try
                {
                    SignedInGamer gamer =
                        Gamer.SignedInGamers[PlayerIndex.One];

                    s_bIsBusy = true;
                    CBoardDef boardDefTemp = null;

                    if (s_BoardDefinitions.TryGetValue(szLeaderboardID, out boardDefTemp))
                    {
                        LeaderboardIdentity id =
                            LeaderboardIdentity.Create(boardDefTemp.Key, boardDefTemp.GameMode);

                        // index is the starting position and count the page size handed to the
                        // reader; the result arrives in LeaderboardReadCallback.
                        LeaderboardReader.BeginRead(id, index, count,
                            new AsyncCallback(LeaderboardReadCallback), null);

                        // This board's summary replaces the previous one after BeginRead. Its
                        // paging flags and size stay at their defaults until the callback fills
                        // them.
                        s_BoardData = new CBoard();
                        s_BoardData.ID = szLeaderboardID;
                        s_BoardData.boardDef = boardDefTemp;
                    }
                    else
                    {
                        // Thrown into the surrounding catch, so an unknown board name is logged
                        // like any other failure and busy is cleared again.
                        throw new KeyNotFoundException("Couldn't find leaderboardID");
                    }
                }
                catch (System.Exception e)
                {
                    LogError("CStats.RequestLeaderboardEntries", e);
                }
            }
        }

        protected static void LeaderboardReadCallback(IAsyncResult result)
        {
            s_bIsBusy = false;
            // As in ReportAchievementCallback, success is set first, and LogError reverts it if
            // EndRead or the entry parsing throws.
            s_bLastOpSucceeded = true;

            try
            {
                s_LeaderboardReader = LeaderboardReader.EndRead(result);

                if (s_LeaderboardReader != null)
                {
                    if (s_BoardData != null)
                    {
                        s_BoardData.bCanPageUp = s_LeaderboardReader.CanPageUp;
                        s_BoardData.bCanPageDown = s_LeaderboardReader.CanPageDown;
                        s_BoardData.entryCount = s_LeaderboardReader.TotalLeaderboardSize;
                    }

                    if (s_EntryList == null)
                    {
                        s_EntryList = new List<CBoardEntry>();
                    }

                    s_EntryList.Clear();

                    CBoardEntry entryTemp;

                    foreach (LeaderboardEntry e in s_LeaderboardReader.Entries)
                    {
                        entryTemp = new CBoardEntry();

                        entryTemp.ID = e.Gamer.Gamertag;
                        entryTemp.Value = e.Rating;

                        // The Rank column value plus one becomes the display rank: a stored 0
                        // shows as "1".
                        int rank = e.Columns.GetValueInt32("Rank") + 1;
                        entryTemp.Ranking = rank.ToString();
                        s_EntryList.Add(entryTemp);
                    }
                }
            }
            catch (System.Exception e)
            {
                LogError("CStats.LeaderboardDataReadCallback", e);
            }
        }

        /// <summary>
        /// Returns the CBoard as Object; it is null until a request with a known board name has
        /// been made.
        /// </summary>
        public static Object GetCurrentBoardData()
        {
            return s_BoardData;
        }

        //If we are authenticated but didn't request any data yet, this will be null
        public static Object GetLastRequestData()
        {
            return s_EntryList;
        }

        public static void ResetAchievements()
        {
            return;
        }
    }
}
