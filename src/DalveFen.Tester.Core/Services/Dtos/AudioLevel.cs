/*
 * Four optional dBm readings, transmit and receive, for the selected and unselected sides.
 */
namespace DalveFen.Tester.Core.Services.Dtos
{
    public class AudioLevel
    {
        public float? SelectedTxDbm { get; set; }
        public float? SelectedRxDbm { get; set; }
        public float? UnselectedTxDbm { get; set; }
        public float? UnselectedRxDbm { get; set; }
    }
}
