/*
 * An accessory whose kind is set to GooseneckMic on construction.
 */
using System;

namespace DalveFen.Core.Services.AccessoryService.Dtos
{
    public class GooseneckMic : Accessory
    {
        public GooseneckMic()
        {
            Type = AccessoryType.GooseneckMic;
        }
    }
}
