/*
 * Ten notification names, each ending in Changed, covering inputs, LEDs, outputs, gains, routes,
 * levels, SIP and alarm.
 */
namespace DalveFen.Tester.Core.Services.Dtos;

public enum HubMethodName
{
    InputStatusChanged,
    LedStatusChanged,
    OutputStatusChanged,
    BrivazoAudioGainChanged,
    OpraAudioGainChanged,
    AudioRouteChanged,
    AudioLevelChanged,
    SipChannelsStatusChanged,
    SipChannelsInfoChanged,
    RemoteAlarmStatusChanged
}
