/*
 * An accessory whose kind is set to WirelessHeadset on construction.
 */
using System;

namespace DalveFen.Core.Services.AccessoryService.Dtos
{
    public class WirelessHeadset : Accessory
    {
        public WirelessHeadset()
        {
            Type = AccessoryType.WirelessHeadset;
        }
    }
}
