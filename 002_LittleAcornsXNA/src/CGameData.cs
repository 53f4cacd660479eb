/*
 * Holds the game's progress and settings for an 80-level campaign laid out as 4 chapters of 4
 * seasons of 5 stages, and converts between a flat level index and chapter, season and stage.
 * Level data that does not change (acorn counts, time limits, par times, names) is read from
 * levelmeta.xml at construction. Per-level progress, customisations, purchases, achievement and
 * leaderboard state and settings live in arrays indexed by level or by enum. OnLevelCompleted is
 * the main write path: it snapshots the old totals, records clears and best times, unlocks levels
 * and customisations, reports achievements and leaderboards, and saves when something changed.
 * Save and Load round-trip progress and settings through a CSaveData byte buffer guarded by a
 * CRC32 and a version number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;

using System.Xml.Linq;

using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CGameData
    {
        public const int NumAvailableChapters = 4;
        public const int NumVisibleChapters = 4;
        public const int NumChapters = 4;
        public const int NumSeasons = 4;
        public const int NumStages = 5;
        public const int NumLevelStyles = 4;
        /// <summary>
        /// Equals NumChapters * NumSeasons * NumStages (4 * 4 * 5). The index arithmetic in
        /// SetCurrentLevel, LevelFromChapterSeasonStage and GetChapter/GetSeason/GetStage depends
        /// on that layout.
        /// </summary>
        public const int NumLevels = 80;
        public const int NumAvailableLevels = 80;
        public const int NumVisibleLevels = 80;
        /// <summary>
        /// Awarded once per level for beating par and once more for collecting all fruit; see
        /// GetTotalCollectedAcorns and GetMaxAcorns.
        /// </summary>
        public const int BonusAcorns = 10;
        public const int BossBonusAcorns = 50;
        /// <summary>
        /// Load applies a save only when its stored version equals this value, so a save written
        /// with any other value is ignored.
        /// </summary>
        public const int SaveVersion = 3;
        public const string SaveName = "savegame.dat";
        /// <summary>
        /// Levels with index 10 and above report locked in the trial (LevelUnlocked).
        /// DisplayBuyScreen fires on index 9, the last level inside the limit.
        /// </summary>
        public const int TrialLimit = 10;
        public const int NumBuyScreens = 1;

        /// <summary>
        /// Chapter index as GetChapter returns it (0 based).
        /// </summary>
        public enum EChapters
        {
            Chapter1 = 0,
            Chapter2,
            Chapter3,
            Chapter4,
        }

        /// <summary>
        /// Level style as GetLevelStyle returns it; the values index the names in GetStyleName.
        /// </summary>
        public enum EStyle
        {
            Spring = 0,
            Summer,
            Autumn,
            Winter,
            /// <summary>
            /// Night is used for the last level of every chapter, which GetLevelStyle maps to 4.
            /// </summary>
            Night,
        }

        private int m_iCurrentLevel;
        private int m_iPrevLevel;
        private int m_iCurrentChapter;
        private float m_fTotalPlayTime;
        /// <summary>
        /// Level the menus should jump to next, or -1 for none. OnLevelCompleted sets it when a
        /// level is unlocked, and GetTargetLevel clears it on read.
        /// </summary>
        private int m_iTargetLevel;
        /// <summary>
        /// Cached by both SetCurrentLevel overloads so CurrentLevelIsBoss needs no recomputation.
        /// </summary>
        private bool m_bBossLevel;

        private SSavedSettings m_xSettings;
        private bool m_bBigFatCheat;

        /// <summary>
        /// These four values are captured at the start of OnLevelCompleted, before the run changes
        /// any state. Callers can then compare the results with what was true before this run,
        /// through the GetPrev... getters.
        /// </summary>
        private int m_iTotalOverallAcornsBefore;
        private bool m_bLevelClearedBefore;
        private bool m_bLevelFruitClearedBefore;
        private bool m_bLevelParredBefore;

        private EFailure m_eFailureType;
        /// <summary>
        /// Result of the last CheckForCustomizationUnlock. It is None when that completion unlocked
        /// nothing.
        /// </summary>
        private ECustomizeElement m_eCustomizeUnlocked;

        /// <summary>
        /// Level that the attempt counter belongs to. Reset sets it to -1, so the first
        /// UpdateAttemptCounter starts the count at 1.
        /// </summary>
        private int m_iAttemptLevel;
        private int m_iAttemptCounter;

        /// <summary>
        /// Both arrays are indexed by the flat level index 0..79; info is static metadata and state
        /// is the player's progress.
        /// </summary>
        private SLevelState[] m_aLevelState = new SLevelState[NumLevels];
        private SLevelInfo[] m_aLevelInfo = new SLevelInfo[NumLevels];
        private CAchievementState[] m_aAchievementState = new CAchievementState[(int)EAchievement.NUM_ACHIEVEMENTS];
        private CLeaderboardState[] m_aLeaderboardState = new CLeaderboardState[(int)ELeaderboard.NUM_LEADERBOARDS];

        private ECustomizeElement[] m_aCustomization = new ECustomizeElement[(int)ECustomizeSlot.Count];
        private bool[] m_abCustomizationUnlocked = new bool[(int)ECustomizeElement.Count];
        private bool[] m_abPurchases = new bool[(int)EPeskyPurchase.Count];

        /// <summary>
        /// One flag per buy screen. Save and Load carry it in both the trial and the full version.
        /// </summary>
        public bool[] abBuyScreensDisplayed = new bool[NumBuyScreens];

        /// <summary>
        /// Localised season names indexed 0..3, filled by the constructor.
        /// </summary>
        private string[] m_astrSeasons;

        /// <summary>
        /// Save and Load do not touch this flag, so its value lasts only for the current run of the
        /// game.
        /// </summary>
        private bool m_bAccelerometerEnabled;

        public SLevelInfo GetLevelInfo(int iLvl) { return m_aLevelInfo[iLvl]; }
        public SLevelState GetLevelState(int iLvl) { return m_aLevelState[iLvl]; }

        /// <summary>
        /// Unlike most setters here, this writes the save file straight away.
        /// </summary>
        public void UnlockPurchase(EPeskyPurchase ePurchase)
        {
            m_abPurchases[(int)ePurchase] = true;
            Save();
        }

        public bool HasPurchased(EPeskyPurchase ePurchase)
        {
            return m_abPurchases[(int)ePurchase];
        }

        public bool BigFatCheatActive()
        {
            return m_bBigFatCheat;
        }

        public ECustomizeElement GetCustomizationUnlocked()
        {
            return m_eCustomizeUnlocked;
        }

        public int GetCurrentChapter()
        {
            return m_iCurrentChapter;
        }

        /// <summary>
        /// Read-once accessor. It returns the pending target and resets it to -1, so a second call
        /// gets -1 until SetTargetLevel or OnLevelCompleted sets a new one.
        /// </summary>
        public int GetTargetLevel()
        {
            int ret = m_iTargetLevel;
            m_iTargetLevel = -1;
            return ret;
        }

        public void SetTargetLevel(int i)
        {
            m_iTargetLevel = i;
        }

        public bool LevelExists(int iLvl) { return m_aLevelInfo[iLvl].bExists; }

        public bool LevelRecentlyUnlocked(int iLvl) {
            return m_aLevelState[iLvl].bRecentlyUnlocked;
        }

        public int GetMusicVolume()
        {
            return m_xSettings.iMusicVolume;
        }

        public int GetSFXVolume()
        {
            return m_xSettings.iFXVolume;
        }

        /// <summary>
        /// Only stores the value. The sound system sees it when UpdateMasterVolumes runs, and it
        /// reaches disk on the next Save.
        /// </summary>
        public void SetMusicVolume(int iVol)
        {
            m_xSettings.iMusicVolume = iVol;
        }

        public void SetSFXVolume(int iVol)
        {
            m_xSettings.iFXVolume = iVol;
        }

        public bool IsLetterboxed()
        {
            return (m_xSettings.bLetterboxed);
        }

        public void SetLetterboxed(bool bEnable)
        {
            m_xSettings.bLetterboxed = bEnable;
        }

        public int    GetPrevLevel() { return m_iPrevLevel; }

        public int    GetPrevOverallAcorns() { return m_iTotalOverallAcornsBefore; }
        public bool   GetPrevLevelCleared() { return m_bLevelClearedBefore; }
        public bool   GetPrevLevelFruitCleared() { return m_bLevelFruitClearedBefore; }
        public bool   GetPrevLevelParred() { return m_bLevelParredBefore; }

        public CAchievementState GetAchievementState(EAchievement eAchi) { return m_aAchievementState[(int)eAchi]; }
        public CLeaderboardState GetLeaderboardState(ELeaderboard eLdbd) { return m_aLeaderboardState[(int)eLdbd]; }
	
        /// <summary>
        /// Reads MainGameShared.s_bIsTrial on every call, so Save, LevelUnlocked and
        /// OnLevelCompleted follow the flag's current value.
        /// </summary>
        public bool IsFullVersion() { return !MainGameShared.s_bIsTrial; }
        public void ShowMarketplace()
        {
            MainGameShared.ShowMarketplace();
        }

        public bool IsAccelerometerEnabled()
        {
            return m_bAccelerometerEnabled;
        }

        public void EnableAccelerometer(bool value)
        {
            m_bAccelerometerEnabled = value;
        }

        /// <summary>
        /// Adds the frame step to the running total. Only a full-version Save writes the total to
        /// disk.
        /// </summary>
        public void IncTotalPlayTime(float fTimeStep)
        {
            m_fTotalPlayTime += fTimeStep;
        }

        public float GetTotalPlayTime()
        {
            return m_fTotalPlayTime;
        }

        /// <summary>
        /// The achievement and leaderboard objects are created before Reset because Reset writes
        /// their fields. Reset(false) also gives every level default info, so any level not listed
        /// in levelmeta.xml keeps bExists false, a 30 s par and a 60 s limit. CAchievements and
        /// CLeaderboards are initialised only after the level metadata is loaded.
        /// </summary>
        public CGameData()
        {
            for (int i = 0; i < (int)EAchievement.NUM_ACHIEVEMENTS; i++) {
                m_aAchievementState[i] = new CAchievementState();
            }

            for (int i = 0; i < (int)ELeaderboard.NUM_LEADERBOARDS; i++) {
                m_aLeaderboardState[i] = new CLeaderboardState();
            }

            Reset(false);

            LoadLevelMetaData();
            CAchievements.Init(this);
            CLeaderboards.Init(this);

            // Uses the localisation keys SEASON_0 to SEASON_3, in season order.
            m_astrSeasons = new string[NumSeasons];
            m_astrSeasons[0] = CLocaliser.GetString("SEASON_0");
            m_astrSeasons[1] = CLocaliser.GetString("SEASON_1");
            m_astrSeasons[2] = CLocaliser.GetString("SEASON_2");
            m_astrSeasons[3] = CLocaliser.GetString("SEASON_3");
        }

        /// <summary>
        /// With the default bStateOnly true, it clears progress, settings, customisations,
        /// achievements and leaderboards but keeps level metadata and purchases. Passing false also
        /// resets those two, which only the constructor does here. Every level starts with
        /// bRecentlyUnlocked true, but only level 0 is unlocked.
        /// </summary>
        public void Reset(bool bStateOnly = true)
        {
            // Set some level states
            int i;
            for(i=0;i<NumLevels;i++)
            {
                m_aLevelState[i].bUnlocked = false;
                m_aLevelState[i].bRecentlyUnlocked = true;
                m_aLevelState[i].bFruitCleared = false;
                m_aLevelState[i].fBestTime = -1.0f;
                m_aLevelState[i].bAcornsCleared = false;
            }
            m_iCurrentLevel = m_iCurrentChapter = 0;
            m_fTotalPlayTime = 0.0f;

            m_iTargetLevel = -1;

            m_bBossLevel = false;

            m_iAttemptLevel = -1;
            m_iAttemptCounter = 0;

            // first level is unlocked by default
            m_aLevelState[0].bUnlocked = true;
            m_aLevelState[0].bRecentlyUnlocked = true;

            // Settings are reset too: both volumes go to 5. UpdateMasterVolumes at the end pushes
            // them to the sound system.
            m_xSettings.iFXVolume = 5;
            m_xSettings.iMusicVolume = 5;
            m_xSettings.bLetterboxed = false;

            if (!bStateOnly)
            {
                for (i = 0; i < NumLevels; i++)
                {
                    m_aLevelInfo[i].bExists = false;
                    m_aLevelInfo[i].fParTime = 30.0f;
                    m_aLevelInfo[i].fTimeLimit = 60.0f;
                    m_aLevelInfo[i].iNumAcorns = 0;
                    m_aLevelInfo[i].strName = "";
                }

                for (i = 0; i < (int)EPeskyPurchase.Count; i++)
                {
                    m_abPurchases[i] = false;
                }
            }

            for (i = 0; i < (int)ECustomizeSlot.Count; i++)
                m_aCustomization[i] = ECustomizeElement.None;

            for (i = 0; i < (int)ECustomizeElement.Count; i++)
                m_abCustomizationUnlocked[i] = false;

            for (i = 0; i < (int)EAchievement.NUM_ACHIEVEMENTS; i++) {
                m_aAchievementState[i].bInSync = true;
                m_aAchievementState[i].iLocalProgress = 0;
            }

            for (i = 0; i < (int)ELeaderboard.NUM_LEADERBOARDS; i++) {
                m_aLeaderboardState[i].bInSync = true;
                m_aLeaderboardState[i].iLocalScore = 0;
            }

            // The snapshot fields are cleared so GetPrev... calls return neutral values until a
            // level is completed.
            m_iTotalOverallAcornsBefore = 0;
            m_bLevelClearedBefore = false;
            m_bLevelFruitClearedBefore = false;
            m_bLevelParredBefore = false;

            m_bBigFatCheat = false;

            UpdateMasterVolumes();
        }

        /// <summary>
        /// Each Level element must carry Chapter, Season, Level, Exists, Acorns, TimeLimit and
        /// ParTime. A missing attribute makes Attribute return null and .Value throw, and Convert
        /// throws on text that is not numeric. The attribute values are 1-based: Chapter=2,
        /// Season=3, Level=4 map to index 3 + (1*4 + 2)*5 = 33.
        /// </summary>
        protected void LoadLevelMetaData()
        {
            XDocument xdoc = XDocument.Load(TitleContainer.OpenStream("Content/levels/levelmeta.xml"));
            XElement meta = xdoc.Element("LevelMetaData");
            XElement levels = meta.Element("Levels");

            // If the xml parse is failing with a NullReferenceException here, it's probably 
            // because the linebreak style of the xml has changed. Make your repository check out
            // with the proper line breaks.
            if (levels != null)
            {
                IEnumerable<XElement> children = levels.Elements("Level");

                foreach (var child in children)
                {
                    int iChapter = 0;
                    int iSeason = 0;
                    int iStage = 0;

                    iChapter = Convert.ToInt32(child.Attribute("Chapter").Value) - 1;
                    iSeason = Convert.ToInt32(child.Attribute("Season").Value) - 1;
                    iStage = Convert.ToInt32(child.Attribute("Level").Value) - 1;

                    // Used here only to compute the flat index. It also changes the current level,
                    // chapter and boss flag, which the call after the loop puts back to level 0.
                    SetCurrentLevel(iChapter, iSeason, iStage);

                    int index = m_iCurrentLevel;

                    // Any non-zero Exists value counts as true.
                    m_aLevelInfo[index].bExists = Convert.ToInt32(child.Attribute("Exists").Value) == 0 ? false : true;
                    m_aLevelInfo[index].iNumAcorns = Convert.ToInt32(child.Attribute("Acorns").Value);
                    m_aLevelInfo[index].fTimeLimit = Convert.ToSingle(child.Attribute("TimeLimit").Value);
                    m_aLevelInfo[index].fParTime = Convert.ToSingle(child.Attribute("ParTime").Value);

                    // For index 33 the key is LEVEL_2_3_4, built from the 1-based chapter, season
                    // and stage.
                    m_aLevelInfo[index].strName = CLocaliser.GetString(string.Format("LEVEL_{0}_{1}_{2}",
                                                iChapter + 1, iSeason + 1, iStage + 1));

                    // boss levels are always worth 50
                    if (m_aLevelInfo[index].iNumAcorns == 0)
                    {
                        if (IsBossLevel(m_iCurrentLevel))
                        {
                            m_aLevelInfo[index].iNumAcorns = BossBonusAcorns;
                        }
                        // auto-magic some acorn data to save hand-coding it all
                        else
                        {
                            m_aLevelInfo[index].iNumAcorns = 1;
                        }
                    }
                }
            }

            // The loop leaves the current level on the last element read, so the current level is
            // set back to the first level.
            SetCurrentLevel(0, 0, 0);
        }

        /// <summary>
        /// Builds a fresh CSaveData and fills it. It serialises the data once to compute the
        /// checksum, stores the checksum, then serialises again and writes that buffer. In the
        /// trial, only the version, level 0's unlock flags, the buy-screen flags and the settings
        /// come from live state. Everything else keeps what the new CSaveData and the default loops
        /// below give it.
        /// </summary>
        public void Save()
        {
            CSaveData gamedata = new CSaveData();

            // initialize create a save data with all current data
            // and generate checksum
            gamedata.uVersion = SaveVersion;

            // Default customisation and achievement/leaderboard entries are filled in first, so a
            // trial save also has defined values in these arrays.
            for (int i = 0; i < (int)ECustomizeSlot.Count; i++)
                gamedata.aCustomization[i] = ECustomizeElement.None;

            for (int i = 0; i < (int)ECustomizeElement.Count; i++)
                gamedata.abCustomizationUnlocked[i] = false;

            for (int i = 0; i < gamedata.aAchievementState.Length; i++) {
                gamedata.aAchievementState[i] = new CAchievementState();
            }
            for (int i = 0; i < gamedata.aLeaderboardState.Length; i++) {
                gamedata.aLeaderboardState[i] = new CLeaderboardState();
            }

            // Only the full version copies progress, customisations, purchases and the cheat flag.
            if (IsFullVersion())
            {
                gamedata.iCurrentLevel = m_iCurrentLevel;
                gamedata.iCurrentChapter = m_iCurrentChapter;
                gamedata.fTotalPlayTime = m_fTotalPlayTime;
                gamedata.iTargetLevel = m_iTargetLevel;
                for (int i = 0; i < NumLevels; i++)
                {
                    gamedata.aLevelState[i] = m_aLevelState[i];
                }

                for (int i = 0; i < (int)EAchievement.NUM_ACHIEVEMENTS; i++) {
                    gamedata.aAchievementState[i] = m_aAchievementState[i];
                }
                for (int i = 0; i < (int)ELeaderboard.NUM_LEADERBOARDS; i++) {
                    gamedata.aLeaderboardState[i] = m_aLeaderboardState[i];
                }

                for (int i = 0; i < (int)ECustomizeSlot.Count; i++)
                    gamedata.aCustomization[i] = m_aCustomization[i];

                for (int i = 0; i < (int)ECustomizeElement.Count; i++)
                    gamedata.abCustomizationUnlocked[i] = m_abCustomizationUnlocked[i];

                for (int i = 0; i < (int)EPeskyPurchase.Count; i++)
                    gamedata.abPurchases[i] = m_abPurchases[i];

                gamedata.bBigFatCheat = m_bBigFatCheat;
            }
            else
            {
                // A level never timed holds -1 (see Reset); a trial save keeps that, or loading it
                // would give every level a best time of 0, which no run can beat.
                for (int i = 0; i < NumLevels; i++)
                    gamedata.aLevelState[i].fBestTime = -1.0f;
            }

            // Level 0's unlock flags are written in both the trial and the full version.
            gamedata.aLevelState[0].bUnlocked = m_aLevelState[0].bUnlocked;
            gamedata.aLevelState[0].bRecentlyUnlocked = m_aLevelState[0].bRecentlyUnlocked;

            for (int i = 0; i < NumBuyScreens; i++)
            {
                gamedata.abBuyScreensDisplayed[i] = abBuyScreensDisplayed[i];
            }

            // Settings
            gamedata.xSettings = m_xSettings;

            //---
            byte[] bytebuff = CFile.ObjectToByteArray(gamedata);

            // The CRC covers the bytes from offset 8 to the end and is taken while uChecksum still
            // has its initial value. Load recomputes the same range on the bytes it reads and
            // requires equality. The stored value therefore matches only if setting uChecksum
            // leaves the bytes from offset 8 onward unchanged.
            uint uChecksum = CFile.CRC32(ref bytebuff, 8, bytebuff.Length - 8);

            gamedata.uChecksum = uChecksum;

            // open the file and write game data to it
            CFile file = new CFile();

            // If the file cannot be opened, nothing is written and no error is raised here.
            if (file.Open(SaveName, EOpenMode.EFileWriteSaveData))
            {
                bytebuff = CFile.ObjectToByteArray(gamedata);
                file.Write(ref bytebuff, bytebuff.Length);
                file.Close();
            }
        }

        /// <summary>
        /// The in-memory state is replaced only when the file opens, deserialises, its CRC matches
        /// and its version equals SaveVersion. Otherwise the current state, normally set up by
        /// Reset, stays as it is. An exception from Read or deserialisation is swallowed, and the
        /// check below decides whether anything is applied.
        /// </summary>
        public void Load()
        {
            CSaveData gamedata = new CSaveData();

            CFile file = new CFile();


            if (file.Open(SaveName, EOpenMode.EFileReadSaveData))
            {
                byte[] bytebuff = new byte[file.Length()];
                uint uChecksum = 0;
                try
                {
                    file.Read(ref bytebuff, bytebuff.Length);
                    gamedata = (CSaveData)CFile.ByteArrayToObject(bytebuff, gamedata.GetType());

                    uChecksum = CFile.CRC32(ref bytebuff, 8, bytebuff.Length - 8);
                }
                catch (Exception)
                {
                    // do nothing... savegame has probably not been setup yet
                    // (only save on level complete so settings will be default)
                }

                if (gamedata != null 
                    && gamedata.uChecksum == uChecksum 
                    && gamedata.uVersion == SaveVersion)
                {
                    // SetCurrentLevel recomputes the chapter and the boss flag. The saved chapter
                    // then overwrites the derived chapter.
                    m_iCurrentLevel = gamedata.iCurrentLevel;
                    SetCurrentLevel(m_iCurrentLevel);
                    m_iCurrentChapter = gamedata.iCurrentChapter;

                    m_fTotalPlayTime = gamedata.fTotalPlayTime;
                    m_iTargetLevel = gamedata.iTargetLevel;

                    for (int i = 0; i < (int)ECustomizeSlot.Count; i++)
                        m_aCustomization[i] = gamedata.aCustomization[i];

                    for (int i = 0; i < (int)ECustomizeElement.Count; i++)
                        m_abCustomizationUnlocked[i] = gamedata.abCustomizationUnlocked[i];

                    for (int i = 0; i < (int)EPeskyPurchase.Count; i++)
                        m_abPurchases[i] = gamedata.abPurchases[i];

                    m_bBigFatCheat = gamedata.bBigFatCheat;

                    for (int i = 0; i < NumLevels; i++)
                    {
                        m_aLevelState[i] = gamedata.aLevelState[i];
                    }

                    // Null entries from the saved data are replaced with fresh objects, so the
                    // rest of the class can index these arrays without null checks.
                    for (int i = 0; i < (int)EAchievement.NUM_ACHIEVEMENTS; i++) {
                        m_aAchievementState[i] = gamedata.aAchievementState[i];
                        if (m_aAchievementState[i] == null) {
                            m_aAchievementState[i] = new CAchievementState();
                        }
                    }
                    for (int i = 0; i < (int)ELeaderboard.NUM_LEADERBOARDS; i++) {
                        m_aLeaderboardState[i] = gamedata.aLeaderboardState[i];
                        if (m_aLeaderboardState[i] == null) {
                            m_aLeaderboardState[i] = new CLeaderboardState();
                        }
                    }

                    for (int i = 0; i < NumBuyScreens; i++)
                    {
                        this.abBuyScreensDisplayed[i] = gamedata.abBuyScreensDisplayed[i];
                    }

                    // Settings
                    m_xSettings = gamedata.xSettings;
                }
                file.Flush();
                file.Close();
            }

            // Runs whether or not a save was applied, so the sound system matches the settings
            // held in memory.
            UpdateMasterVolumes();
        }

        public void UpdateMasterVolumes()
        {
            CGameSounds.SetMasterVolumes(m_xSettings.iMusicVolume, m_xSettings.iFXVolume);
        }

        public string GetCurrentLevelName()
        {
            return m_aLevelInfo[m_iCurrentLevel].strName;
        }

        /// <summary>
        /// The boss stage (last stage of the last season) uses the boss format with only the
        /// chapter number. Other levels get the chapter, the localised season name and the stage,
        /// all 1-based. For example, index 33 gives chapter 2, season name 2 and stage 4.
        /// </summary>
        public string GetCurrentLevelInfoString()
        {
            string szBuffer = null;
            int iChapter = GetChapter(m_iCurrentLevel);
            int iSeason = GetSeason(m_iCurrentLevel);
            int iStage = GetStage(m_iCurrentLevel);

            if (iStage == NumStages - 1 && iSeason == NumSeasons - 1)
            {
                szBuffer = string.Format(CLocaliser.GetString("GAME_LEVELINFO_BOSSSTAGE"), iChapter + 1);
            }
            else
            {
                szBuffer = string.Format(CLocaliser.GetString("GAME_LEVELINFO_NORMALSTAGE"), iChapter + 1, GetSeasonName(iSeason), iStage + 1);
            }
            return szBuffer;
        }

        public string GetCurrentLevelFileName()
        {
            // Each part is written as a single digit with a leading 0, so index 33 gives
            // "levels\\02-03-04". This holds because chapter, season and stage never exceed 4, 4
            // and 5.
            return "levels\\0" + (GetChapter(m_iCurrentLevel) + 1) + "-0" + (GetSeason(m_iCurrentLevel) + 1) + "-0" + (GetStage(m_iCurrentLevel) + 1);
        }

        public string GetSeasonName(int iSeason)
        {
            return m_astrSeasons[iSeason];
        }

        /// <summary>
        /// iStyle runs from 0 to 4 in the same order as EStyle. GetLevelStyle supplies 4 for the
        /// last level of each chapter.
        /// </summary>
        public string GetStyleName(int iStyle)
        {
            string[] pszStr = new string[NumLevelStyles + 1]{
                "spring",
            "summer",
            "autumn",
            "winter",
            "night"};

            return pszStr[iStyle];
        }

        public void SetCurrentLevel(int iChapter, int iSeason, int iStage)
        {
            // Example: chapter 1, season 2, stage 3 gives 3 + (2 + 1*4)*5 = 33, and the boss flag
            // is false because the stage is not 4.
            m_iCurrentLevel = iStage + ((iSeason + (iChapter * NumSeasons)) * NumStages);
            m_iCurrentChapter = iChapter;

            m_bBossLevel = (iSeason == CGameData.NumSeasons - 1 && iStage == CGameData.NumStages - 1);

        }

        /// <summary>
        /// The inverse of the three-argument overload. The chapter is iLevel / 20, and season and
        /// stage come from the helpers below, so index 39 sets chapter 1 and the boss flag.
        /// </summary>
        public void SetCurrentLevel(int iLevel)
        {
            m_iCurrentLevel = iLevel;
            m_iCurrentChapter = iLevel / (CGameData.NumSeasons * CGameData.NumStages);

            int iSeason = GetSeason(iLevel);
            int iStage = GetStage(iLevel);

            m_bBossLevel = (iSeason == CGameData.NumSeasons - 1 && iStage == CGameData.NumStages - 1);
        }

        /// <summary>
        /// True only for indices 19, 39, 59 and 79, the last stage of the last season in each
        /// chapter.
        /// </summary>
        public bool IsBossLevel(int iLevel)
        {
            int iSeason = GetSeason(iLevel);
            int iStage = GetStage(iLevel);

            return (iSeason == CGameData.NumSeasons - 1 && iStage == CGameData.NumStages - 1);
        }

        public bool CurrentLevelIsBoss()
        {
            return m_bBossLevel;
        }


        /// <summary>
        /// Uses the same formula as SetCurrentLevel(int, int, int) but changes no state, so the
        /// loops below can call it freely.
        /// </summary>
        public int LevelFromChapterSeasonStage(int iChapter, int iSeason, int iStage)
        {
            return iStage + ((iChapter * NumSeasons + iSeason) * NumStages);
        }
        //  - Little Acorns specific operations - //
        public int GetChapter(int iLvl) { return iLvl / (NumSeasons * NumStages); }
        /// <summary>
        /// Removes the whole chapters and divides by the stage count. For index 33: chapter 1, (33
        /// - 20) / 5 = season 2.
        /// </summary>
        public int GetSeason(int iLvl)
        {
            int iChap = GetChapter(iLvl);
            return ((iLvl - (iChap * NumSeasons * NumStages)) / NumStages);
        }

        /// <summary>
        /// Example: 33 % 5 gives stage 3.
        /// </summary>
        public int GetStage(int iLvl) { return (iLvl % NumStages); }

        public int GetCurrentLevel() { return m_iCurrentLevel; }

        public float GetLevelTimeLimit(int iLevel) { return m_aLevelInfo[iLevel].fTimeLimit; }

        /// <summary>
        /// Boss levels count BossBonusAcorns (50) whatever their stored count, and every level adds
        /// 20 more for the par and fruit bonuses. Example: a chapter whose 19 other levels hold 1
        /// acorn each totals 19 + 50 + 20*20 = 469.
        /// </summary>
        public int GetMaxAcorns(int iChapter)
        {
            int iMax = 0;

            for (int iSeason = 0; iSeason < CGameData.NumSeasons; iSeason++)
            {
                for (int iStage = 0; iStage < CGameData.NumStages; iStage++)
                {
                    // have to jump back into the level data to get the
                    // level number from chapter, season and stage
                    int iLevel = LevelFromChapterSeasonStage(iChapter, iSeason, iStage);

                    // and finally query the level data to find the number of acorns
                    // for this level, and increment the running total
                    if (IsBossLevel(iLevel))
                    {
                        iMax += BossBonusAcorns;
                    }
                    else
                    {
                        iMax += m_aLevelInfo[iLevel].iNumAcorns;
                    }

                    // each stage has optional fruits, worth 20 collectables each
                    iMax += 2 * BonusAcorns;
                }
            }

            // and we're done
            return iMax;
        }

        /// <summary>
        /// Returns the sum of best times for the chapter's 20 levels. It returns -1 as soon as any
        /// level has no recorded time, since Reset stores -1 and the check treats anything at or
        /// below 0 as untimed.
        /// </summary>
        public float GetTotalClearTime(int iChapter)
        {
            float total = 0;
            for (int iSeason = 0; iSeason < CGameData.NumSeasons; iSeason++)
            {
                for (int iStage = 0; iStage < CGameData.NumStages; iStage++)
                {
                    int iLevel = LevelFromChapterSeasonStage(iChapter, iSeason, iStage);
                    SLevelState pState = GetLevelState(iLevel);
                    // make sure all levels were cleared
                    if (pState.fBestTime <= 0)
                        return -1.0f;
                    total += pState.fBestTime;
                }
            }
            return total;
        }

        public float GetLevelParTime( int iLevel )
        {
            return m_aLevelInfo[iLevel].fParTime;
        }

        /// <summary>
        /// Per level, this adds the level's acorn count if its acorns are cleared, plus 10 if
        /// parred and 10 if all fruit was collected. Example: a cleared level with 8 acorns that
        /// was parred but not fruit-cleared adds 18.
        /// </summary>
        public int GetTotalCollectedAcorns(int iChapter)
        {
            // total acorns collected during the chapter
            int total = 0;

            // go through all levels seasonal stage by stage
            for (int iSeason = 0; iSeason < CGameData.NumSeasons; iSeason++)
            {
                for (int iStage = 0; iStage < CGameData.NumStages; iStage++)
                {
                    // have to jump back into the level data to get the
                    // level number from chapter, season and stage
                    int iLevel = LevelFromChapterSeasonStage(iChapter, iSeason, iStage);

                    if (m_aLevelState[iLevel].bAcornsCleared)
                    {
                        total += m_aLevelInfo[iLevel].iNumAcorns;
                    }

                    // The par bonus depends only on the best time, so it is counted separately
                    // from bAcornsCleared.
                    if (LevelParred(iLevel))
                    {
                        total += BonusAcorns;
                    }

                    if (LevelFruitCleared(iLevel))
                    {
                        total += BonusAcorns;
                    }
                }
            }

            // and we're done
            return total;
        }

        /// <summary>
        /// Sums all four chapters. OnLevelCompleted compares this figure against the chapter unlock
        /// thresholds.
        /// </summary>
        public int GetOverallTotalCollectedAcorns()
        {
            int iTotal = 0;

            for (int iChapter = 0; iChapter < NumChapters; iChapter++)
            {
                iTotal += GetTotalCollectedAcorns(iChapter);
            }

            return iTotal;
        }

        public int GetOverallTotalAcorns()
        {
            int iTotal = 0;

            for (int iChapter = 0; iChapter < NumChapters; iChapter++)
            {
                iTotal += GetMaxAcorns(iChapter);
            }

            return iTotal;
        }

        public int GetTotalLevelAcorns(int iLevel)
        {
            return m_aLevelInfo[iLevel].iNumAcorns;
        }

        public int GetCollectedLevelAcorns(int iLevel)
        {
            // All or nothing: a level contributes its full count only once bAcornsCleared is set.
            return m_aLevelState[iLevel].bAcornsCleared ? m_aLevelInfo[iLevel].iNumAcorns : 0;
        }

        public bool LevelCleared(int iLevel)
        {
            return (m_aLevelState[iLevel].bAcornsCleared);
        }

        public bool LevelFruitCleared(int iLevel)
        {
            return (m_aLevelState[iLevel].bFruitCleared);
        }

        /// <summary>
        /// A best time of -1 (never timed) fails the first test. With a 30 s par, a best of 30.0
        /// counts as parred and 30.01 does not.
        /// </summary>
        public bool LevelParred(int iLevel)
        {
            bool bParred = m_aLevelState[iLevel].fBestTime > 0.0f &&
                    m_aLevelState[iLevel].fBestTime <= m_aLevelInfo[iLevel].fParTime;

            return (bParred);
        }

        /// <summary>
        /// Also clears every recently-unlocked flag so no level is highlighted, and grants all
        /// customisations and purchases. Nothing is saved here.
        /// </summary>
        public void UnlockAll()
        {
            // Unlock all the levels
            for (int iChapter = 0; iChapter < CGameData.NumChapters; iChapter++)
            {
                for (int iSeason = 0; iSeason < CGameData.NumSeasons; iSeason++)
                {
                    for (int iStage = 0; iStage < CGameData.NumStages; iStage++)
                    {
                        int iLevel = LevelFromChapterSeasonStage(iChapter, iSeason, iStage);
                        m_aLevelState[iLevel].bUnlocked = true;
                        m_aLevelState[iLevel].bRecentlyUnlocked = false;
                    }
                }
            }

            UnlockAllCustomizations();

            for (int i = 0; i < (int)EPeskyPurchase.Count; i++)
            {
                m_abPurchases[i] = true;
            }
        }

        /// <summary>
        /// Unlocks every level and sets the cheat flag, which a full-version Save writes to disk.
        /// Customisations and purchases are left as they are, and nothing is saved here.
        /// </summary>
        public void UnlockBigFatCheat()
        {
            // Unlock all the levels
            for (int iChapter = 0; iChapter < CGameData.NumChapters; iChapter++)
            {
                for (int iSeason = 0; iSeason < CGameData.NumSeasons; iSeason++)
                {
                    for (int iStage = 0; iStage < CGameData.NumStages; iStage++)
                    {
                        int iLevel = LevelFromChapterSeasonStage(iChapter, iSeason, iStage);
                        m_aLevelState[iLevel].bUnlocked = true;
                        m_aLevelState[iLevel].bRecentlyUnlocked = false;
                    }
                }
            }

            m_bBigFatCheat = true;
        }

        public bool AllCostumesUnlocked()
        {
            for (int e = 0; e < (int)ECustomizeElement.Count; e++) {
                if (!m_abCustomizationUnlocked[e]) {
                    return(false);
                }
            }
            return(true);
        }

        public void UnlockAllCustomizations()
        {
            for (int e = 0; e < (int)ECustomizeElement.Count; e++)
                m_abCustomizationUnlocked[e] = true;
        }

        /// <summary>
        /// Called before a new unlock in OnLevelCompleted, so only the newest level carries the
        /// highlight.
        /// </summary>
        public void ClearRecentlyUnlockedLevels()
        {
            for (int i = 0; i < CGameData.NumLevels; i++)
            {
                m_aLevelState[i].bRecentlyUnlocked = false;
            }
        }

        /// <summary>
        /// For each chapter, this counts the levels with acorns cleared, and the full clears where
        /// acorns, fruit and par are all done. Each count is reported as progress for that
        /// chapter's achievement. Perfectionist receives the sum of full clears for chapters 1 to
        /// 3.
        /// </summary>
        public void UpdateProgressionAchievements()
        {
            bool[] bFullyUnlocked = new bool[CGameData.NumChapters];
            int[] acornClears = new int[CGameData.NumChapters];
            int[] fullClears = new int[CGameData.NumChapters];

            for( int chapter = 0; chapter < CGameData.NumChapters; ++chapter  ) {

                bFullyUnlocked[chapter] = false;
                fullClears[chapter] = 0;
                acornClears[chapter] = 0;

                for( int season = 0; season < CGameData.NumSeasons; ++season ) {
                    for( int stage = 0; stage < CGameData.NumStages; ++stage ) {
                        int level = LevelFromChapterSeasonStage( chapter, season, stage );
                        SLevelState state = GetLevelState( level );
                        if( state.bAcornsCleared ) {
                            ++acornClears[chapter];

                            if( state.bFruitCleared && LevelParred( level )) {
                                ++fullClears[chapter];
                            }

                        }

                        if( season == CGameData.NumSeasons-1 &&
                            stage  == CGameData.NumStages-1 ) {
                            if( state.bAcornsCleared ) {
                                bFullyUnlocked[chapter] = true;
                            }
                        }

                    }
                }

            }
            CAchievements.ReportProgress( EAchievement.EAchi_Year1, acornClears[0], true );
            CAchievements.ReportProgress( EAchievement.EAchi_Year2, acornClears[1], true );
            CAchievements.ReportProgress( EAchievement.EAchi_Year3, acornClears[2], true );
            CAchievements.ReportProgress( EAchievement.EAchi_Year4, acornClears[3], true );

            CAchievements.ReportProgress( EAchievement.EAchi_Year1FullClear, fullClears[0], true );
            CAchievements.ReportProgress( EAchievement.EAchi_Year2FullClear, fullClears[1], true );
            CAchievements.ReportProgress( EAchievement.EAchi_Year3FullClear, fullClears[2], true );
            CAchievements.ReportProgress( EAchievement.EAchi_Year4FullClear, fullClears[3], true );

            CAchievements.ReportProgress( EAchievement.EAchi_Perfectionist,
                fullClears[0] + fullClears[1] + fullClears[2], true );
        }

        public bool CustomizationUnlocked()
        {
            bool bUnlocked = false;

            // This loops over the slot count but indexes the element-unlock array, so only the
            // first ECustomizeSlot.Count elements are checked.
            for (int i = 0; i < (int)ECustomizeSlot.Count; i++)
                if (m_abCustomizationUnlocked[i])
                    bUnlocked = true;

            return (bUnlocked);
        }

        public ECustomizeElement GetCustomizeElement(ECustomizeSlot eSlot)
        {
            return m_aCustomization[(int)eSlot];
        }

        public void SetCustomizeElement(ECustomizeSlot eSlot, ECustomizeElement eElt)
        {
            m_aCustomization[(int)eSlot] = eElt;
        }

        public bool CustomizationElementUnlocked(ECustomizeElement eElt)
        {
            return m_abCustomizationUnlocked[(int)eElt];
        }

        /// <summary>
        /// Counts elements with a positive iUnlockAt, the only ones CheckForCustomizationUnlock can
        /// unlock.
        /// </summary>
        public int GetNumUnlockableAccessories()
        {
            int nResult = 0;

            for (int i = 0; i < (int)ECustomizeElement.Count; i++)
            {
                CCustomizeElement pElt = CCustomSquirrel.GetElement((ECustomizeElement)i);

                if (pElt.iUnlockAt > 0)
                    nResult++;
            }

            return nResult;
        }

        public int GetNumAccessoriesUnlocked()
        {
            int nResult = 0;

            for (int i = 0; i < (int)ECustomizeElement.Count; i++)
            {
                if (m_abCustomizationUnlocked[i])
                    nResult++;
            }

            return nResult;
        }

        /// <summary>
        /// Calls for the same level count up; a different or negative level restarts at 1. Example:
        /// 5, 5, 5 gives 3, then 6 gives 1.
        /// </summary>
        public void UpdateAttemptCounter(int iLevel)
        {
            if (iLevel != m_iAttemptLevel || iLevel < 0)
            {
                m_iAttemptLevel = iLevel;
                m_iAttemptCounter = 1;
            }
            else
                m_iAttemptCounter++;
        }

        public int GetAttemptCount()
        {
            return m_iAttemptCounter;
        }

        /// <summary>
        /// The hint stays on while 15 or fewer accessories are unlocked.
        /// </summary>
        public bool ShowCustomizationHintBubble()
        {
            return (GetNumAccessoriesUnlocked() <= 15);
        }

        public void SetFailureType(EFailure eFail)
        {
            m_eFailureType = eFail;
        }

        public EFailure GetFailureType()
        {
            return m_eFailureType;
        }

        public bool LevelUnlocked(int iLevel)
        {
            bool bUnlocked = m_aLevelState[iLevel].bUnlocked;

            // levels past the trial limit are locked unless this is the full version
            if (iLevel >= CGameData.TrialLimit && !IsFullVersion())
                bUnlocked = false;

            return bUnlocked;
        }

        /// <summary>
        /// Returns the season index, except for the last level of each chapter, which gets 4
        /// (Night). Example: index 18 gives 3 (Winter) and index 19 gives 4.
        /// </summary>
        public int GetLevelStyle(int iLevel)
        {
            int iSeason = GetSeason(iLevel);
            int iVisibleLevels = CGameData.NumStages * CGameData.NumSeasons;

            if (iLevel % iVisibleLevels == (iVisibleLevels - 1))
                iSeason = CGameData.NumSeasons;

            return iSeason;
        }

        /// <summary>
        /// Fills three strings: the title, then the best time (or a not-cleared text), then the par
        /// time. The best time is shown only when the acorns are cleared and uses the hundredths
        /// format.
        /// </summary>
        public void GetLevelInfoStrings(int iLevel, ref string pszA, ref string pszB, ref string pszC)
        {
            SLevelInfo pInfo = GetLevelInfo(iLevel);

            pszA = CLocaliser.GetString("GAME_LEVELTIME_TITLE");

            if (LevelCleared(iLevel))
            {
                SLevelState pState = GetLevelState(iLevel);
                string szBuffer = null;
                CGameData.FormatTime(ref szBuffer, pState.fBestTime, true);
                pszB = string.Format(CLocaliser.GetString("GAME_LEVELTIME_BEST"), szBuffer);
            }
            else
                pszB = CLocaliser.GetString("GAME_LEVELTIME_NOTCLEARED");

            string szParTime = null;
            CGameData.FormatTime(ref szParTime, pInfo.fParTime, true);
            pszC = string.Format(CLocaliser.GetString("GAME_LEVELTIME_SPEEDRUN"), szParTime);
        }

        /// <summary>
        /// The order matters. The snapshot comes first so the GetPrev... values reflect the state
        /// before this run. The unlocks follow, then achievements and leaderboards, and the save
        /// comes last so the file includes all of it.
        /// </summary>
        public void OnLevelCompleted(CLevelData levelData)
        {
            bool bUnlockedSomething = false;

            m_iPrevLevel = m_iCurrentLevel;
            m_iTotalOverallAcornsBefore = GetOverallTotalCollectedAcorns();
            m_bLevelClearedBefore = LevelCleared(m_iCurrentLevel);
            m_bLevelFruitClearedBefore = LevelFruitCleared(m_iCurrentLevel);
            m_bLevelParredBefore = LevelParred(m_iCurrentLevel);

            int iCollected = levelData.GetCollectedAcorns();
            // On a boss level the collected count is forced to 50, so the level clears whenever
            // its total is 50 or less.
            if (IsBossLevel(m_iCurrentLevel))
                iCollected = BossBonusAcorns;

            // The cleared flag is only ever set here, never cleared, so a worse replay keeps an
            // earlier clear.
            if (iCollected >= levelData.GetTotalAcorns())
            {
                m_aLevelState[m_iCurrentLevel].bAcornsCleared = true;

                bUnlockedSomething = true;
            }

            bool bAllFruitCollected = levelData.GetCollectedFruit() >= levelData.GetTotalFruit();
            if (bAllFruitCollected)
            {
                m_aLevelState[m_iCurrentLevel].bFruitCleared = true;
                CAnalytics.LogEventWithParam("FruityFinish", "Level", GetCurrentLevelInfoString());
            }

            // Runs after the fruit flag is updated, so this run's fruit clear counts toward
            // customisation unlocks.
            m_eCustomizeUnlocked = CheckForCustomizationUnlock();

            // Co-op runs never record a best time.
            if (!CGame.GetInstance().IsCoopGame())
            {
                // Elapsed time is the limit minus the timer value plus any added time. Example: a
                // 60 s limit, a timer reading 35 and 5 s added give 30 s.
                float fLevelTime = m_aLevelInfo[m_iCurrentLevel].fTimeLimit - levelData.GetTimer() + levelData.GetAddedTime();
                if (fLevelTime < m_aLevelState[m_iCurrentLevel].fBestTime ||
                     m_aLevelState[m_iCurrentLevel].fBestTime < 0)
                {
                    // This analytics event needs a time strictly below par, while LevelParred also
                    // accepts a time equal to par.
                    if( fLevelTime < m_aLevelInfo[m_iCurrentLevel].fParTime ) {
                        CAnalytics.LogEventWithParam("SpeedySquirrel", "Level", GetCurrentLevelInfoString());
                    }
                    levelData.FlagTimeRecord();
                    m_aLevelState[m_iCurrentLevel].fBestTime = fLevelTime;

                    bUnlockedSomething = true;
                }
            }

            // update unlocked levels
            if (GetChapter(m_iCurrentLevel) == GetChapter(m_iCurrentLevel + 1))
            {

                bool bUnlock = true; // anyone can unlock, this is a sandbox game
                if (bUnlock)
                {
                    // Reached only when the next index is in the same chapter. From level 19
                    // (chapter 0), index 20 is in chapter 1, so chapter openers are unlocked only
                    // by the acorn thresholds below. From level 79, index 80 is never touched.
                    if (!m_aLevelState[m_iCurrentLevel + 1].bUnlocked)
                    {
                        ClearRecentlyUnlockedLevels();
                        m_aLevelState[m_iCurrentLevel + 1].bUnlocked = true;
                        // In the trial, finishing index 8 highlights index 9. Finishing index 9
                        // unlocks index 10 without a highlight, since LevelUnlocked still reports
                        // it locked.
                        if (m_iCurrentLevel < CGameData.TrialLimit - 1 || IsFullVersion())
                            m_aLevelState[m_iCurrentLevel + 1].bRecentlyUnlocked = true;
                        m_iTargetLevel = m_iCurrentLevel + 1;
                        bUnlockedSomething = true;
                    }
                }
            }

            CAnalytics.LogEventWithParam("LevelCompleted", "Level", GetCurrentLevelInfoString());

            // Chapters open through the overall acorn total, and only in the full version.
            if (IsFullVersion())
            {
                // update authored levels - for full versions there will be 4 chapters
                for (int i = 0; i < CGameData.NumChapters; i++)
                {
	                int iAcorns = GetOverallTotalCollectedAcorns();

                    if (iAcorns >= GetNextChapterUnlockThreshold(i))
                    {
                        if (i < CGameData.NumChapters - 1) // not the last chapter
                        {
                            // This simplifies to (i + 1) * 20, the first level of the next
                            // chapter: 20, 40 and 60 for i = 0, 1 and 2.
                            int unlockIndex = (i + 1) * CGameData.NumSeasons * CGameData.NumVisibleLevels / (CGameData.NumVisibleChapters * CGameData.NumSeasons);
                            // An opener that is already unlocked is skipped, so the target jump
                            // can happen at most once per chapter.
                            if (!m_aLevelState[unlockIndex].bUnlocked)
                            {
                                m_aLevelState[unlockIndex].bUnlocked = true;
                                m_aLevelState[unlockIndex].bRecentlyUnlocked = true;
                                // don't want to end up jumping back to the level select screen when accidentally
                                // collecting acorns after the unlock has happened.
                                if (m_iTotalOverallAcornsBefore < GetNextChapterUnlockThreshold(i) &&
                                    unlockIndex < NumLevels) {
                                    m_iTargetLevel = unlockIndex;
                                }
                            }
                        }
                    }
                }
            }

            // Runs after all state changes so the counts include this run.
            UpdateProgressionAchievements();

            CLeaderboards.UpdateScores();

            // A run that neither clears the acorns, sets a best time nor unlocks a level is not
            // saved here.
            if (bUnlockedSomething)
            {
                Save();            
            }
        }

        /// <summary>
        /// First counts the fruit-cleared levels. It then unlocks every still-locked element whose
        /// positive iUnlockAt is at or below that count. Example: with 12 fruit clears, an element
        /// needing 10 unlocks. When several unlock at once, the element with the highest index is
        /// returned; when none do, None is returned.
        /// </summary>
        protected ECustomizeElement CheckForCustomizationUnlock()
        {
            ECustomizeElement unlock = ECustomizeElement.None;

            int nFruits = 0;

            for (int i = 0; i < NumLevels; i++)
            {
                if (m_aLevelState[i].bFruitCleared)
                    nFruits++;
            }

            for (int i = 0; i < (int)ECustomizeElement.Count; i++)
            {
                if (!m_abCustomizationUnlocked[i])
                {
                    CCustomizeElement pElt = CCustomSquirrel.GetElement((ECustomizeElement)i);

                    if (pElt.iUnlockAt > 0 && nFruits >= pElt.iUnlockAt)
                    {
                        m_abCustomizationUnlocked[i] = true;
                        unlock = (ECustomizeElement)i;
                    }
                }
            }

            return unlock;
        }

        /// <summary>
        /// Overall acorn totals, indexed by chapter, that open the following chapter: 600 opens
        /// level 20, 1250 opens level 40 and 2000 opens level 60.
        /// </summary>
        private static int[] s_iAcornTotalForNextChapter = new int[] { 600, 1250, 2000, 4000 };
        public int GetNextChapterUnlockThreshold(int iChapter) { return s_iAcornTotalForNextChapter[iChapter]; }

        /// <summary>
        /// Index 9 is the last level inside TrialLimit. Only the trial shows the screen there, and
        /// it is marked as displayed.
        /// </summary>
        public bool DisplayBuyScreen()
        {
            if (!IsFullVersion() && (this.m_iCurrentLevel == 9))
            {
                abBuyScreensDisplayed[0] = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Without hundredths, the time rounds up to whole seconds: 61.2 becomes 62, giving "1:02".
        /// With hundredths, whole seconds are truncated and the fraction is rounded up: 61.25 gives
        /// "1:01.25".
        /// </summary>
        public static void FormatTime(ref string szBuffer, float fSeconds, bool bHundredths = false)
        {
            if (!bHundredths)
            {
                int iTimeLimit = (int)CMath.Ceil(fSeconds);
                int iTimeMinutes = iTimeLimit / 60;
                int iTimeSeconds = iTimeLimit % 60;
                szBuffer = string.Format("{0}:{1:D2}", iTimeMinutes, iTimeSeconds);
            }
            else
            {
                int truncatedSecs = (int)fSeconds;
                int iTimeMinutes = truncatedSecs / 60;
                int iTimeSeconds = truncatedSecs % 60;
                int iHundreths = (int)CMath.Ceil(fSeconds * 100) % 100;
                szBuffer = string.Format("{0}:{1:D2}.{2:D2}", iTimeMinutes, iTimeSeconds, iHundreths);
            }
        }

        /// <summary>
        /// Uses the same arithmetic as the string overload. The builder is cleared first, so the
        /// result replaces any earlier contents.
        /// </summary>
        public static void FormatTime(ref NTStringBuilder strb, float fSeconds, bool bHundredths)
        {
            if (!bHundredths)
            {
                int iTimeLimit = (int)CMath.Ceil(fSeconds);
                int iTimeMinutes = iTimeLimit / 60;
                int iTimeSeconds = iTimeLimit % 60;
                strb.Clear();
                strb.AppendNumber(iTimeMinutes);
                strb.Append(":");
                strb.AppendNumber(iTimeSeconds, 2);
            }
            else
            {
                int truncatedSecs = (int)fSeconds;
                int iTimeMinutes = truncatedSecs / 60;
                int iTimeSeconds = truncatedSecs % 60;
                int iHundreths = (int)CMath.Ceil(fSeconds * 100) % 100;
                strb.Clear();
                strb.AppendNumber(iTimeMinutes);
                strb.Append(":");
                strb.AppendNumber(iTimeSeconds, 2);
                strb.Append(".");
                strb.AppendNumber(iHundreths, 2);
            }
        }
    }
}
