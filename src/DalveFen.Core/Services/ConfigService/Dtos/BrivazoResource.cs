/*
 * Describes one configurable resource as flat properties: its display order and colors,
 * auto-answer and mute flags, a SIP address, active and inactive volume levels with their
 * minimums, a conference channel and two alerts.
 */
namespace DalveFen.Core.Services.ConfigService.Dtos
{
    public class BrivazoResource
    {
        public int Id { get; set; }
        public int TypeId { get; set; }
        public int StateId { get; set; }
        /// <summary>
        /// OpId with OpName, and CimResourceId with CimResourceName, carry an id and a name side by
        /// side; no code here ties each pair together.
        /// </summary>
        public int OpId { get; set; }
        public string OpName { get; set; }
        public int CimResourceId { get; set; }
        public string CimResourceName { get; set; }
        public int Order { get; set; }
        public string Name { get; set; }
        public string TextColor { get; set; }
        public string ImageName { get; set; }
        public string ImageColor { get; set; }
        public string BackgroundColor { get; set; }
        public bool AutoAnswer { get; set; }
        public bool AutoMuteSelectedAudio { get; set; }
        public string SipAddress { get; set; }
        public int ActiveVolumeLevel { get; set; }
        public bool IsActiveVolumeMuted { get; set; }
        public int InactiveVolumeLevel { get; set; }
        public bool IsInactiveVolumeMuted { get; set; }
        public int MinActiveVolumeLevel { get; set; }
        public int MinInactiveVolumeLevel { get; set; }
        public string ConferenceChannel { get; set; }
        public string AlertFilename { get; set; }
        /// <summary>
        /// Each alert appears both as an id here and as a nested AlertInfo below.
        /// </summary>
        public int AlertId { get; set; }
        public int DtmfAlertId { get; set; }

        /// <summary>
        /// Alert and DtmfAlert have no initializer, so they stay null unless something assigns
        /// them.
        /// </summary>
        public AlertInfo Alert { get; set; }
        public AlertInfo DtmfAlert { get; set; }
    }
}
