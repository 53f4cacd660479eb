using System;
using System.IO;

namespace Decoder
{
    /// <summary>
    /// Reads a RIFF WAVE file (PCM, Microsoft ADPCM or IMA ADPCM) and decodes it one block at a
    /// time into 16-bit little-endian PCM. The data chunk is held in memory, so Rewind needs no
    /// seeking.
    /// </summary>
    public class CADPCMStream
    {
        // PCM has no blocks of its own: this many frames make one.
        private const int c_iPCMFramesPerBlock = 4096;

        private static readonly int[] s_aiMSAdaptation = { 230, 230, 230, 230, 307, 409, 512, 614, 768, 614, 512, 409, 307, 230, 230, 230 };
        private static readonly int[] s_aiMSCoef1 = { 256, 512, 0, 192, 240, 460, 392 };
        private static readonly int[] s_aiMSCoef2 = { 0, -256, 0, 64, 0, -208, -232 };

        private static readonly int[] s_aiIMAIndex = { -1, -1, -1, -1, 2, 4, 6, 8, -1, -1, -1, -1, 2, 4, 6, 8 };
        private static readonly int[] s_aiIMAStep = {
            7, 8, 9, 10, 11, 12, 13, 14, 16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45,
            50, 55, 60, 66, 73, 80, 88, 97, 107, 118, 130, 143, 157, 173, 190, 209, 230, 253, 279, 307,
            337, 371, 408, 449, 494, 544, 598, 658, 724, 796, 876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066,
            2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428, 4871, 5358, 5894, 6484, 7132, 7845, 8630, 9493, 10442, 11487, 12635, 13899,
            15289, 16818, 18500, 20350, 22385, 24623, 27086, 29794, 32767 };

        private Stream m_Stream;
        private WAVE_FORMAT m_eFormat;
        private int m_iChannels;
        private int m_iSamplesPerSecond;
        private int m_iBlockAlign;
        private int m_iBitsPerSample;
        private int[] m_aiCoef1 = s_aiMSCoef1;
        private int[] m_aiCoef2 = s_aiMSCoef2;
        private byte[] m_aData;
        private int m_iDataPos;
        private int m_iTotalFrames = -1; // from the fact chunk; -1 when there is none
        private int m_iFramesDone;

        public CADPCMStream(Stream stream)
        {
            m_Stream = stream;
            BinaryReader reader = new BinaryReader(stream);

            if (ReadID(reader) != "RIFF")
            {
                throw new InvalidDataException("Not a RIFF file");
            }
            reader.ReadInt32();
            if (ReadID(reader) != "WAVE")
            {
                throw new InvalidDataException("Not a WAVE file");
            }

            while (m_aData == null)
            {
                string szID = ReadID(reader);
                int iSize = reader.ReadInt32();
                byte[] aChunk = reader.ReadBytes(iSize);
                if ((iSize & 1) != 0 && szID != "data")
                {
                    reader.ReadByte(); // chunks are padded to even sizes
                }

                if (szID == "fmt ")
                {
                    m_eFormat = (WAVE_FORMAT)BitConverter.ToUInt16(aChunk, 0);
                    m_iChannels = BitConverter.ToUInt16(aChunk, 2);
                    m_iSamplesPerSecond = BitConverter.ToInt32(aChunk, 4);
                    m_iBlockAlign = BitConverter.ToUInt16(aChunk, 12);
                    m_iBitsPerSample = BitConverter.ToUInt16(aChunk, 14);

                    // MS ADPCM extra data: cbSize, samples per block, coefficient count, pairs.
                    if (m_eFormat == WAVE_FORMAT.ADPCM && iSize >= 22)
                    {
                        int iNumCoef = BitConverter.ToUInt16(aChunk, 20);
                        m_aiCoef1 = new int[iNumCoef];
                        m_aiCoef2 = new int[iNumCoef];
                        for (int i = 0; i < iNumCoef; ++i)
                        {
                            m_aiCoef1[i] = BitConverter.ToInt16(aChunk, 22 + i * 4);
                            m_aiCoef2[i] = BitConverter.ToInt16(aChunk, 24 + i * 4);
                        }
                    }
                }
                else if (szID == "fact")
                {
                    m_iTotalFrames = BitConverter.ToInt32(aChunk, 0);
                }
                else if (szID == "data")
                {
                    m_aData = aChunk;
                }
            }

            if (m_eFormat != WAVE_FORMAT.PCM && m_eFormat != WAVE_FORMAT.ADPCM && m_eFormat != WAVE_FORMAT.IMA_ADPCM)
            {
                throw new NotSupportedException("WAVE format " + m_eFormat);
            }
        }

        public int GetSamplesPerSecond()
        {
            return m_iSamplesPerSecond;
        }

        public int GetChannels()
        {
            return m_iChannels;
        }

        public void Rewind()
        {
            m_iDataPos = 0;
            m_iFramesDone = 0;
        }

        public void Dispose()
        {
            if (m_Stream != null)
            {
                m_Stream.Dispose();
                m_Stream = null;
            }
            m_aData = null;
        }

        /// <summary>
        /// Returns the next block as 16-bit little-endian PCM, or null at the end of the data.
        /// </summary>
        public byte[] DecodeNextBlock()
        {
            int iBlockBytes = (m_eFormat == WAVE_FORMAT.PCM) ? m_iBlockAlign * c_iPCMFramesPerBlock : m_iBlockAlign;
            iBlockBytes = Math.Min(iBlockBytes, m_aData.Length - m_iDataPos);
            int iStart = m_iDataPos;
            m_iDataPos += iBlockBytes;

            int iFrames;
            if (m_eFormat == WAVE_FORMAT.PCM)
            {
                iFrames = iBlockBytes / m_iBlockAlign;
            }
            else if (m_eFormat == WAVE_FORMAT.ADPCM)
            {
                iFrames = (iBlockBytes < 7 * m_iChannels) ? 0 : 2 + (iBlockBytes - 7 * m_iChannels) * 2 / m_iChannels;
            }
            else
            {
                iFrames = (iBlockBytes < 4 * m_iChannels) ? 0 : 1 + (iBlockBytes - 4 * m_iChannels) / (4 * m_iChannels) * 8;
            }

            if (m_iTotalFrames >= 0)
            {
                iFrames = Math.Min(iFrames, m_iTotalFrames - m_iFramesDone);
            }
            if (iFrames <= 0)
            {
                return null;
            }
            m_iFramesDone += iFrames;

            short[] aSamples = new short[iFrames * m_iChannels];
            if (m_eFormat == WAVE_FORMAT.PCM)
            {
                DecodePCM(iStart, aSamples);
            }
            else if (m_eFormat == WAVE_FORMAT.ADPCM)
            {
                DecodeMSADPCM(iStart, aSamples, iFrames);
            }
            else
            {
                DecodeIMAADPCM(iStart, aSamples, iFrames);
            }

            byte[] aBytes = new byte[aSamples.Length * 2];
            Buffer.BlockCopy(aSamples, 0, aBytes, 0, aBytes.Length);
            return aBytes;
        }

        private static string ReadID(BinaryReader reader)
        {
            return System.Text.Encoding.ASCII.GetString(reader.ReadBytes(4));
        }

        private void DecodePCM(int iPos, short[] aSamples)
        {
            for (int i = 0; i < aSamples.Length; ++i)
            {
                if (m_iBitsPerSample == 8)
                {
                    aSamples[i] = (short)((m_aData[iPos + i] - 128) << 8);
                }
                else
                {
                    aSamples[i] = BitConverter.ToInt16(m_aData, iPos + i * 2);
                }
            }
        }

        private void DecodeMSADPCM(int iPos, short[] aSamples, int iFrames)
        {
            int iCh = m_iChannels;
            int[] aiPredictor = new int[iCh];
            int[] aiDelta = new int[iCh];
            int[] aiSample1 = new int[iCh];
            int[] aiSample2 = new int[iCh];

            for (int c = 0; c < iCh; ++c)
            {
                aiPredictor[c] = m_aData[iPos + c];
                aiDelta[c] = BitConverter.ToInt16(m_aData, iPos + iCh + c * 2);
                aiSample1[c] = BitConverter.ToInt16(m_aData, iPos + iCh * 3 + c * 2);
                aiSample2[c] = BitConverter.ToInt16(m_aData, iPos + iCh * 5 + c * 2);
                // The header's older sample plays first.
                aSamples[c] = (short)aiSample2[c];
                if (iFrames > 1)
                {
                    aSamples[iCh + c] = (short)aiSample1[c];
                }
            }
            iPos += iCh * 7;

            // Nibbles follow frame by frame, channel by channel, high nibble first.
            int iCount = (iFrames - 2) * iCh;
            for (int n = 0; n < iCount; ++n)
            {
                int c = n % iCh;
                int iNibble = ((n & 1) == 0) ? (m_aData[iPos + n / 2] >> 4) : (m_aData[iPos + n / 2] & 0x0F);
                int iSigned = (iNibble >= 8) ? iNibble - 16 : iNibble;

                int iPred = (aiSample1[c] * m_aiCoef1[aiPredictor[c]] + aiSample2[c] * m_aiCoef2[aiPredictor[c]]) >> 8;
                iPred = Math.Clamp(iPred + iSigned * aiDelta[c], -32768, 32767);

                aiSample2[c] = aiSample1[c];
                aiSample1[c] = iPred;
                aiDelta[c] = Math.Max(16, (s_aiMSAdaptation[iNibble] * aiDelta[c]) >> 8);

                aSamples[2 * iCh + n] = (short)iPred;
            }
        }

        private void DecodeIMAADPCM(int iPos, short[] aSamples, int iFrames)
        {
            int iCh = m_iChannels;
            for (int c = 0; c < iCh; ++c)
            {
                int iHeader = iPos + c * 4;
                int iPred = BitConverter.ToInt16(m_aData, iHeader);
                int iIndex = Math.Clamp((int)m_aData[iHeader + 2], 0, 88);
                aSamples[c] = (short)iPred;

                // Each channel's nibbles come in 4-byte groups (8 samples, low nibble first),
                // the groups of the channels taking turns.
                for (int f = 1; f < iFrames; ++f)
                {
                    int k = f - 1;
                    int iByte = iPos + iCh * 4 + ((k / 8) * iCh + c) * 4 + (k % 8) / 2;
                    int iNibble = ((k & 1) == 0) ? (m_aData[iByte] & 0x0F) : (m_aData[iByte] >> 4);

                    int iStep = s_aiIMAStep[iIndex];
                    int iDiff = iStep >> 3;
                    if ((iNibble & 1) != 0) iDiff += iStep >> 2;
                    if ((iNibble & 2) != 0) iDiff += iStep >> 1;
                    if ((iNibble & 4) != 0) iDiff += iStep;
                    if ((iNibble & 8) != 0) iDiff = -iDiff;

                    iPred = Math.Clamp(iPred + iDiff, -32768, 32767);
                    iIndex = Math.Clamp(iIndex + s_aiIMAIndex[iNibble], 0, 88);

                    aSamples[f * iCh + c] = (short)iPred;
                }
            }
        }
    }
}
