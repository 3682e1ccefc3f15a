/*
 * An accessory whose kind is set to Handset on construction.
 */
using System;

namespace DalveFen.Core.Services.AccessoryService.Dtos
{
    public class Handset : Accessory
    {
        public Handset()
        {
            Type = AccessoryType.Handset;
        }
    }
}
