/*
 * Wave format codes for uncompressed PCM and two ADPCM sample encodings.
 */
namespace Decoder
{
    public enum WAVE_FORMAT
    {
        UNKNOWN = 0x0000,
        PCM = 0x0001,
        ADPCM = 0x0002,
        IMA_ADPCM = 0x0011
    };
}
