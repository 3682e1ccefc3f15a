/*
 * Settings for a sample recording file: disabled, named sample.pcm, channel 0, zero channels and a
 * zero sample limit by default.
 */
namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public class SampleAudioRecording
    {



        #region Ctor
        #endregion
        #region Properties

        public bool Enable { get; set; }
        public string Filename { get; set; } = "sample.pcm";
        public int FirstChannelNumber { get; set; }
        public int ChannelCount { get; set; }
        public int SampleLimit { get; set; }= 0;
        #endregion
    }
}
