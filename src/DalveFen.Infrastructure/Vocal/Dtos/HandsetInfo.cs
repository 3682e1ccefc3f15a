/*
 * Handset hook state and mute policy flags; both off-hook mute options default to true, while
 * every other flag starts false.
 */
namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public class HandsetInfo
    {



        #region Ctor
        #endregion
        #region Properties
        public bool MuteSelectedVolumeOnPrimaryHandsetOffHook { get; set; } = true;
        public bool MuteSelectedVolumeOnSecondaryHandsetOffHook { get; set; } = true;
        public bool CanMuteSelectedVolumeWhenPrimaryHandsetOnHook { get; set; }
        public bool CanMuteSelectedVolumeWhenSecondaryHandsetOnHook { get; set; }
        public bool CanMuteActiveVolumeWhenOnHook { get; set; }
        /// <summary>
        /// Current hook state for each handset, kept alongside the policy flags.
        /// </summary>
        public bool IsPrimaryHandsetOffHook { get; set; }
        public bool IsSecondaryHandsetOffHook { get; set; }

        public bool UnmuteMicrophoneWhenPttPressed { get; set; }
        #endregion
    }
}
