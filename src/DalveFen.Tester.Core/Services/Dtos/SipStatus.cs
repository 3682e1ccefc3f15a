/*
 * SIP address and registration status code for one channel. SipAddress starts as null.
 */
namespace DalveFen.Tester.Core.Services.Dtos;

public class SipStatus
{
    public int ChannelId { get; set; }
    public string SipAddress { get; set; }
    public int SipRegistrationStatus { get; set; }
}
