namespace DalveFen.Infrastructure.Audio.Dtos
{
    public class AlarmInfo
    {
        #region Properties

        public int Id { get; set; }
        public string Name { get; set; }
        public int OpId { get; set; }
        public int OpResourceId { get; set; }
        public int SpeakerVolume { get; set; }
        public int SystemVolume { get; set; }
        public int InitialDelayInMs { get; set; }
        public int RepeatCount { get; set; }
        public int RepeatDelayInMs { get; set; }
        public string OriginalFilename { get; set; }
        public string SaveFilename { get; set; }
        public int UploadedFileId { get; set; }
        public long UploadedFileSize { get; set; }
        public bool IsAlarmOnChannelOne { get; set; }
        public bool IsAlarmOnChannelTwo { get; set; }

        #endregion
    }
}
