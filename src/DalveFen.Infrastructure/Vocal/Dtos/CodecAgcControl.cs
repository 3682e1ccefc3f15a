/*
 * Codec AGC settings that the Extensions methods pack into register bytes; any value outside those
 * methods' accepted steps makes the packing return null.
 */
namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public class CodecAgcControl
    {
        #region Ctor

        #endregion

        #region Properties

        public bool Enable { get; set; }
        public decimal TargetLevel { get; set; }
        public int AttackTime { get; set; }
        public int DecayTime { get; set; }
        public float MaxGainAllowed { get; set; }
        public int NoiseGateHysteresisLevel { get; set; }
        public int NoiseGateThreshold { get; set; }
        public bool AgcClipSteppingEnabled { get; set; }

        #endregion
    }
}
