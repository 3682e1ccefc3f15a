/*
 * Holds one set of Brivazo audio gain and mute values, covering the codec paths and the MAX9768
 * and TPA0712 amplifier stages, which MessageHubService sends to web clients. Every property is
 * nullable, so one instance can carry only some of the values, and MessageHubService's log text
 * leaves the null ones out. Clone gives a caller an independent copy to edit.
 */
using System;

namespace DalveFen.Tester.Core.Services.Dtos
{
    public class BrivazoAudioGain : ICloneable
    {
        /// <summary>
        /// Codec values come in pairs: an int? level and a bool? flag with the same name plus
        /// Muted.
        /// </summary>
        public int? CodecVolumeControlLeft { get; set; }
        public bool? CodecVolumeControlLeftMuted { get; set; }
        public int? CodecVolumeControlRight { get; set; }
        public bool? CodecVolumeControlRightMuted { get; set; }
        public int? CodecPgaLeft { get; set; }
        public bool? CodecPgaLeftMuted { get; set; }
        public int? CodecPgaRight { get; set; }
        public bool? CodecPgaRightMuted { get; set; }
        public int? CodecPrimaryMicrophone { get; set; }
        public bool? CodecPrimaryMicrophoneMuted { get; set; }
        public int? CodecSecondaryMicrophone { get; set; }
        public bool? CodecSecondaryMicrophoneMuted { get; set; }
        public int? CodecAuxMicrophone { get; set; }
        public bool? CodecAuxMicrophoneMuted { get; set; }
        public int? CodecLdacToPrimaryHandset { get; set; }
        public bool? CodecLdacToPrimaryHandsetMuted { get; set; }
        public int? CodecLpcToPrimaryHandset { get; set; }
        public bool? CodecLpcToPrimaryHandsetMuted { get; set; }
        public int? CodecLdacToSecondaryHandset { get; set; }
        public bool? CodecLdacToSecondaryHandsetMuted { get; set; }
        public int? CodecLpcToSecondaryHandset { get; set; }
        public bool? CodecLpcToSecondaryHandsetMuted { get; set; }

        /// <summary>
        /// The PGA outputs toward the PC follow the same level-plus-mute pairing as the codec
        /// inputs above.
        /// </summary>
        public int? CodecLeftPgaToPcOutput { get; set; }
        public bool? CodecLeftPgaToPcOutputMuted { get; set; }
        public int? CodecRightPgaToPcOutput { get; set; }
        public bool? CodecRightPgaToPcOutputMuted { get; set; }

        /// <summary>
        /// Speaker, handset and line output stages, again one level and one mute flag for each.
        /// </summary>
        public int? CodecLdacToSelectedSpeaker { get; set; }
        public bool? CodecLdacToSelectedSpeakerMuted { get; set; }
        public int? CodecLpcToSelectedSpeaker { get; set; }
        public bool? CodecLpcToSelectedSpeakerMuted { get; set; }
        public int? CodecRdacToUnselectedSpeaker { get; set; }
        public bool? CodecRdacToUnselectedSpeakerMuted { get; set; }
        public int? CodecRpcToUnselectedSpeaker { get; set; }
        public bool? CodecRpcToUnselectedSpeakerMuted { get; set; }
        public int? CodecPrimaryHandsetOutput { get; set; }
        public bool? CodecPrimaryHandsetOutputMuted { get; set; }
        public int? CodecSecondaryHandsetOutput { get; set; }
        public bool? CodecSecondaryHandsetOutputMuted { get; set; }
        public int? CodecLineOutput { get; set; }
        public bool? CodecLineOutputMuted { get; set; }
        public int? CodecSelectedSpeakerOutput { get; set; }
        public bool? CodecSelectedSpeakerOutputMuted { get; set; }
        public int? CodecUnselectedSpeakerOutput { get; set; }
        public bool? CodecUnselectedSpeakerOutputMuted { get; set; }

        /// <summary>
        /// The MAX9768 and TPA0712 amplifier levels have no mute flag, only a level.
        /// </summary>
        public int? Max9768SelectedSpeaker { get; set; }
        public int? Max9768UnselectedSpeaker { get; set; }

        public int? Tpa0712LineOut { get; set; }
        public int? Tpa0712Aux { get; set; }
        public int? Tpa0712PrimaryHandset { get; set; }
        public int? Tpa0712SecondaryHandset { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, but every property is an int? or bool? value, so
        /// the copy shares no state with the source and changing it leaves the original intact. It
        /// returns object, so callers cast the result back to BrivazoAudioGain.
        /// </summary>
        public object Clone() => MemberwiseClone();
    }
}
