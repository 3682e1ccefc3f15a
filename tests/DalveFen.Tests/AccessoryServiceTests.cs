using DalveFen.Core.Services.AccessoryService;
using DalveFen.Core.Services.AccessoryService.Dtos;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DalveFen.Tests;

/// <summary>AccessoryService's port rules, as the program registers it.</summary>
[Collection("Board")]
public class AccessoryServiceTests(ProgramFixture program)
{
    private IAccessoryService Accessories => program.Services.GetRequiredService<IAccessoryService>();

    [Fact]
    public void AudioAccessories_AttachOnlyToAudioPorts()
    {
        Assert.True(Accessories.AttachAudioAccessoryToPort(new WiredHeadset(), PortType.Headset));
        Assert.False(Accessories.AttachAudioAccessoryToPort(new Handset(), PortType.External));
    }

    [Fact]
    public void PttSources_ActivateTheirTargetPort()
    {
        Assert.True(Accessories.AttachPttAccessoryToPort(PortType.External, PortType.Headset));
        Assert.False(Accessories.AttachPttAccessoryToPort(PortType.Handset, PortType.Aux));

        Assert.Equal(new[] { PortType.Headset }, Accessories.ActivateTargetPtt(PortType.External));
        Assert.Empty(Accessories.ActivateTargetPtt(PortType.Handset));
    }

    [Fact]
    public void MuteWhenPttPressed_IsKeptPerPort()
    {
        Assert.True(Accessories.SetMuteWhenPttPressed(PortType.Aux, true));
        Assert.True(Accessories.SetMuteWhenPttPressed(PortType.OnScreen, false));

        Assert.True(Accessories.MuteActiveSpeakerWhenPttPressed(PortType.Aux));
        Assert.False(Accessories.MuteActiveSpeakerWhenPttPressed(PortType.OnScreen));
        Assert.False(Accessories.SetMuteWhenPttPressed(PortType.None, true));
    }
}
