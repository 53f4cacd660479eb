/*
 * Starts the title song through CGameSounds, then reads CMusicPlayer's song and CSoundSystem's
 * private channel array by reflection. It checks that the song is playing with buffers queued and
 * that a channel went active for the Select sound.
 */
using System.Linq;
using LittleAcornsXNA;
using Microsoft.Xna.Framework.Audio;
using TwoDeeXNA;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
    [Collection("Game")]
    public class JobSound
    {
        // The title song is decoded and streamed by CMusicPlayer, and a game sound plays
        // on a CSoundSystem channel.
        [Fact]
        public void MusicStreamsAndASoundEffectPlays()
        {
            ToTitleMenu();
            CGameSounds.PlayMusic("audio/music/night.wav");
            // Ten frames give the player time to start the song and queue its first buffers.
            Frames(10);
            var song = Field<CSong>(CSoundSystem.GetMusicPlayer(), "m_Song");
            Assert.NotNull(song);
            Assert.Equal(SoundState.Playing, song.Instance.State);
            Assert.True(song.Instance.PendingBufferCount > 0);

            CGameSounds.Play(EGameSound.Select);
            var channels = (CSoundChannel[])typeof(CSoundSystem).GetField("s_pChannels",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Assert.Contains(channels, c => c.GetState() == ESoundChannelState.Active);
            ToTitleMenu();
        }
    }
}
