/*
 * On/off state for each LED and for the LCD backlight. Every property is nullable, so one instance
 * can carry only some states, and MessageHubService's log text leaves out the null ones.
 */
namespace DalveFen.Tester.Core.Services.Dtos
{
    public class LedStatus
    {
        public bool? SelectedRedLed { get; set; }
        public bool? SelectedGreenLed { get; set; }
        public bool? UnselectedRedLed { get; set; }
        public bool? UnselectedGreenLed { get; set; }
        public bool? BrivazoRedLed { get; set; }
        public bool? BrivazoGreenLed { get; set; }
        public bool? SpareRedLed { get; set; }
        public bool? SpareGreenLed { get; set; }
        public bool? LcdBackLight { get; set; }
        public bool? AuxRedLed { get; set; }
        public bool? AuxGreenLed { get; set; }
        public bool? OpraRedLed { get; set; }
        public bool? OpraGreenLed { get; set; }
    }
}
