/*
 * Both change handlers go through the caching Get, so either one sets the gain reported later.
 * GetGain computes without caching.
 */
namespace DalveFen.Core.Services.BrivazoService.MasterGain;

public class SelectedMasterGain : MasterGain
{
    public int GainOnBrivazoChange(int volume)
    {
        return Get(volume);
    }

    public int GainOnOpChange(int volume) {
        return Get(volume);
    }

    public int GetGain(int volume) {
        return Gain(volume);
    }
}
