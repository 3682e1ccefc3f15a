/*
 * Exposes MasterGain's caching Get and non-caching Gain under aux-specific method names.
 */
namespace DalveFen.Core.Services.BrivazoService.MasterGain;

public class AuxMasterGain : MasterGain
{
    public int GainOnOpraChange(int volume)
    {
        return Get(volume);
    }

    public int GetGain(int volume) {
        return Gain(volume);
    }
}
