/*
 * Three integer gains: active voice transmit and receive, and inactive receive.
 */
namespace DalveFen.Tester.Core.Services.Dtos
{
    public class IpbxGain
    {
        public int ActiveVoiceTx { get; set; }
        public int ActiveVoiceRx { get; set; }
        public int InactiveVoiceRx { get; set; }
    }
}
