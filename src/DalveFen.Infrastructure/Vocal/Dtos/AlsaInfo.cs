/*
 * ALSA buffer depth and cushion in milliseconds, plus a mixer enable switch.
 */
namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public class AlsaInfo
    {
        public int? BufferDepthInMilliseconds { get; set; }

        public int? BufferCushionInMilliseconds { get; set; }

        public bool IsAlsaMixerEnabled { get; set; }
    }
}
