/*
 * Accessory kinds, and a base class whose subclasses fix the kind in their constructors. A plain
 * Accessory keeps the default, Invalid.
 */
using System;

namespace DalveFen.Core.Services.AccessoryService.Dtos
{
    public enum AccessoryType
    {
        Invalid,
        Handset,
        WiredHeadset,
        WirelessHeadset,
        GooseneckMic,
        DesktopMic,
        ExternalPtt,
        OnScreenPtt
    }
    public class Accessory
    {
        public AccessoryType Type { get; set; }
    }
}
