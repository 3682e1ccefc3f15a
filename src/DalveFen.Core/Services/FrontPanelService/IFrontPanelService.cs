/*
 * Contract for driving the front panel from system state. Each Task method signals one state
 * change. Settable Action callbacks carry LED, backlight and LCD button changes outward, and
 * assigning one replaces any earlier callback, unlike event subscription.
 */
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Core.Services.BrivazoService.MasterLed;

namespace DalveFen.Core.Services.FrontPanelService;

public interface IFrontPanelService
{
    Task<bool> BrivazoServiceInitialized(bool status);
    Task<bool> SignalRConnected(bool status);
    Task<bool> SystemRestarting();
    Task<bool> SystemOsUpdating();
    Task<bool> AppUpdating();
    Task<bool> SystemShutdown();
    Task<bool> AppRestarting(bool isConfigUpdate = false);
    Task<bool> AppCannotStart();
    Task<bool> ShowAteMode(bool show);
    Action<LedColor, bool> OnBrivazoLedChanged { get; set; }
    Action<LedColor, bool> OnOpraLedChanged { get; set; }
    Action<bool> OnBrivazoLcdBackLightChanged { get; set; }
    Action<LcdButtonType, bool> OnBrivazoLcdButtonChanged { get; set; }
}
