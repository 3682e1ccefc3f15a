/*
 * Converts a volume into a master gain in whole dB. It interpolates linearly in amplitude between
 * 10^-0.85 (-17 dB) and 10^0.5 (10 dB), then takes 20·log10 of the result. Get stores the
 * converted value in GainInDb, while Gain computes the same value without storing it. Toggle flips
 * a mute flag that swaps the reported gain for MinGainInDb.
 */
namespace DalveFen.Core.Services.BrivazoService.MasterGain;

public class MasterGain
{
    protected const double MinGainInDb = -17;
    protected const double MaxGainInDb = 10;
    protected double MinGainInDbLinear;
    protected double MaxGainInDbLinear;
    protected int GainInDb;
    protected bool IsMuted;

    protected readonly double GainCoefficientLinear;

    public MasterGain() {
        MinGainInDbLinear =
            Math.Pow(10, -0.85); // increase to -0.9 to get lower volume at Brivazo change midpoint
        MaxGainInDbLinear = Math.Pow(10, 0.5);
        GainCoefficientLinear = (MaxGainInDbLinear - MinGainInDbLinear) / 100;
    }
    
    /// <summary>
    /// Example: volume 50 gives 0.1413 + 0.0302·50 ≈ 1.652, and 20·log10 of that is about 4.36,
    /// returned as 4. The int cast truncates toward zero, so volume 10 gives about -7.06 and
    /// returns -7.
    /// </summary>
    public int Get(int? volume = null) {
        if (!volume.HasValue) return GainInDb;

        var gainInDbLinear = MinGainInDbLinear + GainCoefficientLinear * volume;
        GainInDb = (int)(20 *
                         Math.Log10((double)gainInDbLinear)); // Gain (dB) = 20log10(MinGainInDbLinear + Diff * volume) 
        return GainInDb;
    }

    /// <summary>
    /// While muted, returns -17. Otherwise returns the cached GainInDb, which stays 0 until Get has
    /// been called with a volume.
    /// </summary>
    public int Toggle()
    {
        IsMuted = !IsMuted;
        return IsMuted ? (int)MinGainInDb : GainInDb;
    }

    public int Gain(int volume)
    {
        var gainInDbLinear = MinGainInDbLinear + GainCoefficientLinear * volume;
        return (int)(20 *
                     Math.Log10(gainInDbLinear)); // Gain (dB) = 20log10(MinGainInDbLinear + Diff * volume) 
    }
}
