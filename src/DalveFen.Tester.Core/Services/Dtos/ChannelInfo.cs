namespace DalveFen.Tester.Core.Services.Dtos
{
    /// <summary>
    /// A class that has asterisk sip channel info of the board for Web
    /// </summary>
    public class ChannelInfo
    {
        /// <summary>
        /// Starts at -1 rather than 0, so an unset Id differs from a channel numbered 0.
        /// </summary>
        public int Id { get; set; } = -1;
        public bool IsSelected { get; set; }
        public int SelectedVolumeLevel { get; set; }
        public bool IsSelectedVolumeMuted { get; set; }
        public int UnselectedVolumeLevel { get; set; }
        public bool IsUnselectedVolumeMuted { get; set; }
        public string ConferenceAddress { get; set; }
        public bool IsInConference { get; set; }
        public string Name { get; set; }
    }
}
