/*
 * Snapshot of board inputs sent to web clients: volume knobs as strings, and buttons, pedal, PTT,
 * hook and detect lines as bools. MessageHubService keeps one instance and updates single fields,
 * so the Brivazo and Opra fields are held side by side.
 */
namespace DalveFen.Tester.Core.Services.Dtos
{
    public class InputStatus
    {
        //BRIVAZO Start
        public string SelectedVolume { get; set; }
        public bool SelectedButton { get; set; }
        /// <summary>
        /// Filled from an int's text form like SelectedVolume, e.g. 7 becomes "7"; it stays null
        /// until first reported.
        /// </summary>
        public string UnselectedVolume { get; set; }
        public bool UnselectedButton { get; set; }
        public bool FootPedal { get; set; }
        public bool FootPedalPtt { get; set; }
        public bool AuxPtt { get; set; }
        public bool PrimaryHandsetPtt { get; set; }
        public bool SecondaryHandsetPtt { get; set; }
        public bool PrimaryHandsetHookState { get; set; }
        public bool SecondaryHandsetHookState { get; set; }

        public bool LcdUpButton { get; set; }
        public bool LcdCenterButton { get; set; }
        public bool LcdDownButton { get; set; }
        //BRIVAZO End

        //OPRA Start
        public string AuxVolume { get; set; }
        public bool AuxButton { get; set; }
        public bool OpraSwitch { get; set; }
        public bool Detect1 { get; set; }
        public bool Detect2 { get; set; }
        //OPRA End
    }
}
