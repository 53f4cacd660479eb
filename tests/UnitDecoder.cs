/*
 * Opens test WAVs from the data folder beside the test binaries and decodes them block by block
 * through DecodeAll into one array of 16-bit samples. A plain PCM ramp is compared sample for
 * sample. Two stereo ADPCM files are checked by their first and last samples, length and sum, then
 * decoded again after Rewind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Decoder;
using Xunit;

namespace Tests
{
    // Decoder.CADPCMStream turns the game's music WAVs into 16-bit PCM blocks.
    public class UnitDecoder
    {
        static CADPCMStream Open(string szName) =>
            new CADPCMStream(File.OpenRead(Path.Combine(AppContext.BaseDirectory, "data", szName)));

        static short[] DecodeAll(CADPCMStream s)
        {
            var samples = new List<short>();
            for (byte[] b = s.DecodeNextBlock(); b != null; b = s.DecodeNextBlock())
            {
                // Each pair of bytes becomes one sample through BitConverter, so a block holds
                // half as many samples as bytes.
                for (int i = 0; i < b.Length; i += 2) samples.Add(BitConverter.ToInt16(b, i));
            }
            // Once the stream has ended it must keep returning null.
            Assert.Null(s.DecodeNextBlock());
            return samples.ToArray();
        }

        [Fact]
        public void Pcm16MonoRampComesBackSampleForSample()
        {
            CADPCMStream s = Open("pcm16_mono_ramp.wav");
            Assert.Equal(1, s.GetChannels());
            Assert.Equal(8000, s.GetSamplesPerSecond());
            short[] a = DecodeAll(s);
            // The samples are i * 256 - 32768 for i from 0 to 255: -32768, -32512, and so on up to
            // 32512.
            Assert.Equal(Enumerable.Range(0, 256).Select(i => (short)(i * 256 - 32768)), a);
        }

        [Theory]
        [InlineData("msadpcm_stereo.wav", new int[] { 0, 10098, 2710, 11725, 5124, 7290, 6924, -2298, 7846, -10126, 7896, -11797 },
            new int[] { 6864, 11480, 4960, 6631, 2769, -2347 }, 142513)]
        [InlineData("imaadpcm_stereo.wav", new int[] { 0, 0, 2403, 11054, 4807, 6748, 6992, -2388, 7844, -10693, 8102, -11771 },
            new int[] { 6842, 11876, 4922, 5944, 2598, -1606 }, -94406)]
        public void AdpcmStereoDecodesToKnownSamplesAndRewinds(string szName, int[] aiFirst, int[] aiLast, long lSum)
        {
            CADPCMStream s = Open(szName);
            Assert.Equal(2, s.GetChannels());
            Assert.Equal(8000, s.GetSamplesPerSecond());

            short[] a = DecodeAll(s);
            Assert.Equal(2200, a.Length); // 1100 frames, as the fact chunk says
            Assert.Equal(aiFirst, a.Take(12).Select(v => (int)v));
            Assert.Equal(aiLast, a.Skip(a.Length - 6).Select(v => (int)v));
            Assert.Equal(lSum, a.Sum(v => (long)v));

            s.Rewind();
            Assert.Equal(a, DecodeAll(s));
        }
    }
}
