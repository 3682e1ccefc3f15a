/*
 * RTP decode volumes for one channel. ChannelId defaults to -1, so an instance whose channel was
 * never set cannot be mistaken for channel 0.
 */
namespace DalveFen.Tester.Core.Services.Dtos;

public class VoipGain
{
    public int ChannelId { get; set; } = -1;
    public int? RtpDecodeSelectedVolume { get; set; }
    public bool? RtpDecodeSelectedVolumeMuted { get; set; }
    public int? RtpDecodeUnselectedVolume { get; set; }
    public bool? RtpDecodeUnselectedVolumeMuted { get; set; }
}
