/*
 * Three switches for ATA, LEC and AGC sample recording, all off by default.
 */
namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public class DebugInfo
    {



        #region Ctor
        #endregion
        #region Properties

        public bool IsAtaSampleRecordingEnabled { get; set; }

        public bool IsLecSampleRecordingEnabled { get; set; }

        public bool IsAgcSampleRecordingEnabled { get; set; }

        #endregion
    }
}
