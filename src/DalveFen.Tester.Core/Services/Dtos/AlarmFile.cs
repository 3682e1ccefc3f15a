/*
 * Carries the settings of one remote-alarm sound file: which file plays, how many times and with
 * what delays it repeats, and on which of two channels it sounds.
 */
namespace DalveFen.Tester.Core.Services.Dtos
{
    /// <summary>
    /// Remote alarm about file information for Web
    /// </summary>
    public class AlarmFile
    {
        public int Id { get; set; }
        public string FileName { get; set; }
        public int RepeatCount { get; set; }
        public int RepeatDelayInSeconds { get; set; }
        public int InitialDelayInSeconds { get; set; }
        public bool IsAlarmOnChannelOne { get; set; }
        public bool IsAlarmOnChannelTwo { get; set; }
    }
}
