/*
 * An accessory whose kind is set to WiredHeadset on construction.
 */
using System;

namespace DalveFen.Core.Services.AccessoryService.Dtos
{
    public class WiredHeadset : Accessory
    {
        public WiredHeadset()
        {
            Type = AccessoryType.WiredHeadset;
        }
    }
}
