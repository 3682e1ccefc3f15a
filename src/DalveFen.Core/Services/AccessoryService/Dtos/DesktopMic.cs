/*
 * An accessory whose kind is set to DesktopMic on construction.
 */
using System;

namespace DalveFen.Core.Services.AccessoryService.Dtos
{
    public class DesktopMic : Accessory
    {
        public DesktopMic()
        {
            Type = AccessoryType.DesktopMic;
        }
    }
}
