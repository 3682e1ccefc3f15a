/*
 * Audio levels in dBm for the selected and unselected channels; each is null when the adapter
 * could not convert its raw value.
 */
namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public class AudioPowerLevel
    {
        #region Ctor

        #endregion

        #region Properties

        public float? SelectedTxDbm { get; set; }
        public float? SelectedRxDbm { get; set; }
        public float? UnselectedTxDbm { get; set; }
        public float? UnselectedRxDbm { get; set; }
        #endregion
    }
}
