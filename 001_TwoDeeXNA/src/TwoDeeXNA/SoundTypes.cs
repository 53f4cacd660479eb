/*
 * Sound channel states and sample formats; Invalid is -1, so PCM8_Mono is 0 and Count is 8.
 */
namespace TwoDeeXNA
{
    public enum ESoundChannelState
    {
        Inactive,
        Active,
        Finished
    }

    public enum ESoundFormat
    {
        Invalid = -1,
        PCM8_Mono,
        PCM8_Stereo,
        PCM16_Mono,
        PCM16_Stereo,
        ADPCM_Mono,
        ADPCM_Stereo,
        MP3,
        OGG,

        Count
    }
}
