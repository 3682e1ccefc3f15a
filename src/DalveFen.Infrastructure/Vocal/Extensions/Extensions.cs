/*
 * Packs CodecAgcControl settings into three codec register bytes; each method returns null for a
 * null control or any value outside its accepted set, so null means no valid byte, not zero.
 */
using System;
using DalveFen.Infrastructure.Vocal.Dtos;

namespace DalveFen.Infrastructure.Vocal.Extensions;

public static class Extensions
{
    /// <summary>
    /// Bit 7 is enable, bits 6-4 target level, bits 3-2 attack and bits 1-0 decay, and only the
    /// listed values map. Example: enabled, -10, 16, 400 gives 0x80 | 0x20 | 0x08 | 0x02 = 0xAA.
    /// </summary>
    public static byte? GetAgcControlRegisterA(this CodecAgcControl control)
    {
        if (control == null) return null;
        var enable = (uint)(control.Enable ? 1 << 7 : 0);
        uint? target = null;
        if (control.TargetLevel == -5.5m) target = 0;
        else if (control.TargetLevel == -8) target = 1 << 4;
        else if (control.TargetLevel == -10) target = 2 << 4;
        else if (control.TargetLevel == -12) target = 3 << 4;
        else if (control.TargetLevel == -14) target = 4 << 4;
        else if (control.TargetLevel == -17) target = 5 << 4;
        else if (control.TargetLevel == -20) target = 6 << 4;
        else if (control.TargetLevel == -24) target = 7 << 4;
        else return null;
        var attack = control.AttackTime switch
        {
            8 => 0u,
            11 => 1u << 2,
            16 => 2u << 2,
            20 => 3u << 2,
            _ => (uint?)null
        };
        if (attack == null) return null;
        var decay = control.DecayTime switch
        {
            100 => 0u,
            200 => 1u,
            400 => 2u,
            500 => 3u,
            _ => (uint?)null
        };
        if (decay == null) return null;
        return (byte)(enable | target.Value | attack.Value | decay.Value);
    }

    /// <summary>
    /// Gain 0 to 59 in 0.5 dB steps, shifted into bits 7-1: 20.5 gives 41, then 82 (0x52); the uint
    /// cast truncates part steps, so 20.7 also gives 41.
    /// </summary>
    public static byte? GetAgcControlRegisterB(this CodecAgcControl control)
    {
        if (control == null) return null;
        if (control.MaxGainAllowed < 0 || control.MaxGainAllowed > 59) return null;
        var maxGain = control.MaxGainAllowed / 0.5;
        var result = (uint)maxGain << 1;
        return (byte)result;
    }

    /// <summary>
    /// Bit 0 is clip stepping, bits 7-6 hysteresis (levels 1-4; 0 passes the range check but still
    /// yields null) and bits 5-1 the threshold index. Threshold 0 gives index 0; -30 to -90 maps to
    /// (|t| - 30) / 2 + 1, so -40 gives 6, stored as 12. With clip on and level 2 the byte is 0x01
    /// | 0x40 | 0x0C = 0x4D.
    /// </summary>
    public static byte? GetAgcControlRegisterC(this CodecAgcControl control)
    {
        if (control == null) return null;
        if (control.NoiseGateHysteresisLevel < 0 || control.NoiseGateHysteresisLevel > 4) return null;
        var hysteresis = control.NoiseGateHysteresisLevel switch
        {
            1 => 0u,
            2 => 1u << 6,
            3 => 2u << 6,
            4 => 3u << 6,
            _ => (uint?)null
        };
        if (hysteresis == null) return null;
        uint? gateThreshold = null;
        if (control.NoiseGateThreshold == 0)
            gateThreshold = 0;
        else
        {
            if (control.NoiseGateThreshold < -90 || control.NoiseGateThreshold > -30) return null;
            if (control.NoiseGateThreshold == 0) gateThreshold = 0;
            else
            {
                var th = Math.Abs(control.NoiseGateThreshold) - 30;
                var index = th / 2 + 1;
                gateThreshold = (uint)(index << 1);
            }
        }

        var clip = (uint)(control.AgcClipSteppingEnabled ? 1 : 0);
        var result = clip | hysteresis.Value | gateThreshold;
        if (result == null) return null;
        return (byte)result;
    }
}
