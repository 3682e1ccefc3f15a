/*
 * Output flags for both device families: SendBrivazoOutputStatus and SendOpraOutputStatus both
 * take this type, and the Opra-prefixed flags sit beside the others in one object. Each flag is
 * bool?, so a flag that is not set stays null instead of reading as false.
 */
namespace DalveFen.Tester.Core.Services.Dtos;

public class OutputStatus
{
    public bool? SelectedOutputMute { get; set; }
    public bool? UnselectedOutputMute { get; set; }
    public bool? PrimaryTwelveVoltEnable { get; set; }
    public bool? SecondaryTwelveVoltEnable { get; set; }
    public bool? AuxMpr { get; set; }
    public bool? AuxPower { get; set; }
    public bool? HandsetPower { get; set; }
    public bool? SelectedPower { get; set; }
    public bool? UnselectedPower { get; set; }
    public bool? SelectedLoopback { get; set; }
    public bool? UnselectedLoopback { get; set; }
    public bool? AuxOutputMute { get; set; }
    public bool? OpraOutputMute { get; set; }
    public bool? OpraPower { get; set; }
    public bool? OpraOne12VEnable { get; set; }
    public bool? OpraTwo12VEnable { get; set; }
    public bool? OpraThree12VEnable { get; set; }
    public bool? RelayOneEnable { get; set; }
    public bool? RelayTwoEnable { get; set; }
}
