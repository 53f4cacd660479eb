/*
 * UnitSaveData serialises a CSaveData through CFile and checks the byte layout: the version in the
 * first four bytes, the checksum in the next four, and the rest unaffected by the checksum.
 * UnitSave writes a full-version save with one CGameData, loads it into a second and compares both
 * as serialised bytes. It then flips a bit in the file and expects a third to load as a fresh
 * default. The existing save, the storage device, the trial flag and the game's statics are put
 * back afterwards.
 */
using System;
using System.IO;
using System.Linq;
using LittleAcornsXNA;
using Microsoft.Xna.Framework.GamerServices;
using TwoDeeXNA;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
    // Progress saved through CGameData comes back; a damaged save is turned away.
    public class UnitSaveData
    {
        [Fact]
        public void SaveDataRoundTripsWithVersionAndChecksumFirst()
        {
            var d = new CSaveData { uVersion = CGameData.SaveVersion, uChecksum = 0xA1B2C3D4, iCurrentLevel = 33 };
            d.aLevelState[7].fBestTime = 9.5f;
            byte[] ab = CFile.ObjectToByteArray(d);

            Assert.Equal((uint)CGameData.SaveVersion, BitConverter.ToUInt32(ab, 0));
            Assert.Equal(0xA1B2C3D4, BitConverter.ToUInt32(ab, 4));
            var back = (CSaveData)CFile.ByteArrayToObject(ab, typeof(CSaveData));
            Assert.Equal(9.5f, back.aLevelState[7].fBestTime);
            // Serialising the read-back object gives the same bytes again.
            Assert.Equal(ab, CFile.ObjectToByteArray(back));

            // Save hashes bytes 8 onward before it sets the checksum, so they must not move.
            d.uChecksum = 0;
            Assert.Equal(ab.Skip(8), CFile.ObjectToByteArray(d).Skip(8));
        }
    }

    [Collection("Game")]
    public class UnitSave
    {
        /// <summary>
        /// Comparing whole serialised objects checks every field at once.
        /// </summary>
        static byte[] State(CGameData d) => CFile.ObjectToByteArray(d);

        [Fact]
        public void SavedProgressLoadsBackAndACorruptSaveIsRejected()
        {
            Until(() => G != null && G.GetGameData() != null, "game data");
            StorageDeviceManager dm = StorageDeviceManager.DeviceManager;
            bool bHadDevice = dm.Device != null;
            if (!bHadDevice)
            {
                dm.PromptForDevice();
                Until(() => dm.Device != null, "storage device");
            }
            string szSave = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "SavedGames", CFile.s_TitleName, CGameData.SaveName);
            // The player's own save file, if any, is kept so it can be written back afterwards.
            byte[] abOld = File.Exists(szSave) ? File.ReadAllBytes(szSave) : null;
            bool bWasTrial = Guide.IsTrialMode;
            Guide.IsTrialMode = false; // only the full version saves progress
            Main.s_MainGameShared.CheckTrial();
            try
            {
                var writer = new CGameData();
                writer.UnlockAll();
                writer.SetCurrentLevel(33);
                writer.IncTotalPlayTime(123.5f);
                writer.SetMusicVolume(3);
                writer.GetLeaderboardState(ELeaderboard.TotalAcorns).iLocalScore = 77;
                writer.Save();
                Assert.True(File.Exists(szSave));

                var reader = new CGameData();
                reader.Load();
                Assert.Equal(State(writer), State(reader));

                byte[] ab = File.ReadAllBytes(szSave);
                ab[8] ^= 1; // the music volume, inside the checksummed range
                File.WriteAllBytes(szSave, ab);
                var rejected = new CGameData();
                rejected.Load();
                // A rejected load leaves the same state as a fresh CGameData.
                Assert.Equal(State(new CGameData()), State(rejected));
            }
            finally
            {
                Guide.IsTrialMode = bWasTrial;
                Main.s_MainGameShared.CheckTrial();
                CGameData game = G.GetGameData();
                // The writer and readers above rebind these statics, so they go back to the game's
                // own data.
                CAchievements.Init(game);
                CLeaderboards.Init(game);
                game.UpdateMasterVolumes();
                if (abOld != null) File.WriteAllBytes(szSave, abOld);
                else File.Delete(szSave);
                // The device is cleared only if this test asked for it.
                if (!bHadDevice) dm.ClearDevice();
            }
        }
    }
}
