/*
 * Maps a volume onto a handset gain in whole dB. It interpolates linearly between amplitude ratios
 * 1 and 10 and converts the result back with 20·log10, so volume 0 to 100 spans 0 to 20 dB.
 */
namespace DalveFen.Core.Services.BrivazoService.HandsetVolume;

public class HandsetGain
{
    protected const double MinGainInDb = 0; 
    protected const double MaxGainInDb = 20;
    protected double MinGainInDbLinear;
    protected double MaxGainInDbLinear;
    protected int GainInDb;

    protected readonly double GainCoefficientLinear;

    public HandsetGain() {
        MinGainInDbLinear = Math.Pow(10, MinGainInDb);
        MaxGainInDbLinear = Math.Pow(10, MaxGainInDb / 20);
        GainCoefficientLinear = (MaxGainInDbLinear - MinGainInDbLinear) / 100;
        GainInDb = 0;
    }
    
    /// <summary>
    /// With no argument, returns the gain cached by the last call that had a volume. Example: 50
    /// gives 1 + 0.09·50 = 5.5, then 20·log10(5.5) ≈ 14.8, truncated to 14.
    /// </summary>
    public int Get(int? volume = null) {
        if (!volume.HasValue) return GainInDb;

        var gainInDbLinear = MinGainInDbLinear + GainCoefficientLinear * volume;
        GainInDb = (int)(20 * Math.Log10((double)gainInDbLinear)); // Gain (dB) = 20log10(MinGainInDbLinear + Diff * volume) 
        return GainInDb;
    }
}
