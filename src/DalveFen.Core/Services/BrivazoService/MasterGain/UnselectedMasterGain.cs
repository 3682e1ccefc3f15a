/*
 * Both change handlers cache the computed gain through Get. CurrentGain returns that cached value
 * without recomputing.
 */
namespace DalveFen.Core.Services.BrivazoService.MasterGain;

public class UnselectedMasterGain : MasterGain
{
    public int GainOnBrivazoChange(int volume)
    {
        return Get(volume);
    }

    public int GainOnOpChange(int volume) {
        return Get(volume);
    }

    public int CurrentGain()
    {
        return Get();
    }
}
