/*
 * Provides extension methods for the web interface: one reads a debug flag from configuration, and
 * two convert audio routing between the Brivazo form and a DTO. The Brivazo form is an array of
 * routes, each with one input and a list of outputs. The DTO has one sub-object per input and one
 * boolean per output that input may feed. Only specific input/output pairs exist in the DTO, so
 * any other pair is dropped on the way in. Because the reverse conversion can only produce those
 * same pairs, a round trip keeps just the supported routes.
 */
namespace DalveFen.WebInterface.Extensions
{
    using System.Collections.Generic;
    using Microsoft.Extensions.Configuration;
    using DalveFen.Tester.Core.Services.Dtos;
    using DalveFen.WebInterface.Controllers.Dtos;

    public static class Extensions
	{
		/// <summary>
		/// Returns false when the setting is absent or is not text that bool.TryParse accepts, such
		/// as "true" or "false" in any letter case.
		/// </summary>
		public static bool IsDebugResourcesEnabled(this IConfiguration configuration)
		{
			if (bool.TryParse(configuration["Debug:IsDebugResourcesEnabled"], out var isEnabled))
				return isEnabled;
			return false;
		}
		
		/// <summary>
		/// Flags are only ever set to true here and never cleared, so several entries for the same
		/// input combine. Example: one PrimaryHandset entry with [LineOut] and another with
		/// [GainAmplifierLeft] leave PrimaryHandsetInput.GainAmplifierLeftOut true.
		/// </summary>
		public static AudioRouteDto GetAudioRouteResponse(this AudioRouteBrivazo[] audioRoutes)
		{
			var audioRouteDto = new AudioRouteDto();

			foreach (var audioRoute in audioRoutes)
			{
				// An input value not listed in the switch matches no case and changes nothing.
				switch (audioRoute.Input)
				{
					// The handset inputs only recognise the left gain amplifier as an output; any
					// other output in their list is ignored.
					case InputRouteBrivazo.PrimaryHandset:
						foreach (var output in audioRoute.Outputs)
						{
							if (output == OutputRouteBrivazo.GainAmplifierLeft)
								audioRouteDto.PrimaryHandsetInput.GainAmplifierLeftOut = true;
						}
						break;

					case InputRouteBrivazo.SecondaryHandset:
						foreach (var output in audioRoute.Outputs)
						{
							if (output == OutputRouteBrivazo.GainAmplifierLeft)
								audioRouteDto.SecondaryHandsetInput.GainAmplifierLeftOut = true;
						}
						break;

					// The auxiliary input only recognises the right gain amplifier.
					case InputRouteBrivazo.AuxInput:
						foreach (var output in audioRoute.Outputs)
						{
							if (output == OutputRouteBrivazo.GainAmplifierRight)
								audioRouteDto.AuxInput.GainAmplifierRightOut = true;
						}
						break;

					// Example: outputs [PrimaryHandset, LineOut, SelectedSpeaker] set
					// PrimaryHandsetOut and SelectedSpeakerOut. LineOut is ignored because it is
					// not a recognised target for this input.
					case InputRouteBrivazo.LineInLeft:
						foreach (var output in audioRoute.Outputs)
						{
							if (output == OutputRouteBrivazo.PrimaryHandset)
								audioRouteDto.LineInLeftInput.PrimaryHandsetOut = true;
							else if (output == OutputRouteBrivazo.SecondaryHandset)
								audioRouteDto.LineInLeftInput.SecondaryHandsetOut = true;
							else if (output == OutputRouteBrivazo.SelectedSpeaker)
								audioRouteDto.LineInLeftInput.SelectedSpeakerOut = true;
						}
						break;

					// Only UnselectedSpeaker is recognised for this input.
					case InputRouteBrivazo.LineInRight:
						foreach (var output in audioRoute.Outputs)
						{
							if (output == OutputRouteBrivazo.UnselectedSpeaker)
								audioRouteDto.LineInRightInput.UnselectedSpeakerOut = true;
						}
						break;

					case InputRouteBrivazo.VolumeControlLeft:
						foreach (var output in audioRoute.Outputs)
						{
							if (output == OutputRouteBrivazo.PrimaryHandset)
								audioRouteDto.VolumeControlLeftInput.PrimaryHandsetOut = true;
							else if (output == OutputRouteBrivazo.SecondaryHandset)
								audioRouteDto.VolumeControlLeftInput.SecondaryHandsetOut = true;
							else if (output == OutputRouteBrivazo.SelectedSpeaker)
								audioRouteDto.VolumeControlLeftInput.SelectedSpeakerOut = true;
						}
						break;

					case InputRouteBrivazo.VolumeControlRight:
						foreach (var output in audioRoute.Outputs)
						{
							if (output == OutputRouteBrivazo.UnselectedSpeaker)
								audioRouteDto.VolumeControlRightInput.UnselectedSpeakerOut = true;
						}
						break;

					// Both gain amplifier inputs map only to LineOut.
					case InputRouteBrivazo.GainAmplifierLeft:
						foreach (var output in audioRoute.Outputs)
						{
							if (output == OutputRouteBrivazo.LineOut)
								audioRouteDto.GainAmplifierLeftInput.LineOut = true;
						}
						break;

					case InputRouteBrivazo.GainAmplifierRight:
						foreach (var output in audioRoute.Outputs)
						{
							if (output == OutputRouteBrivazo.LineOut)
								audioRouteDto.GainAmplifierRightInput.LineOut = true;
						}
						break;
				}
			}
			return audioRouteDto;
		}

		/// <summary>
		/// Builds at most one route per input, in a fixed order set by the checks below, whatever
		/// order the original array had. An all-false DTO yields an empty array.
		/// </summary>
		public static AudioRouteBrivazo[] GetAudioRouteRequest(this AudioRouteDto dto)
		{
			var audioRoutes = new List<AudioRouteBrivazo>();

			if (dto.PrimaryHandsetInput.GainAmplifierLeftOut)
			{
				var audioRouteBrivazo = new AudioRouteBrivazo
				{
					Input = InputRouteBrivazo.PrimaryHandset,
					Outputs = new[] { OutputRouteBrivazo.GainAmplifierLeft }
				};
				audioRoutes.Add(audioRouteBrivazo);
			}

			if (dto.SecondaryHandsetInput.GainAmplifierLeftOut)
			{
				var audioRouteBrivazo = new AudioRouteBrivazo
				{
					Input = InputRouteBrivazo.SecondaryHandset,
					Outputs = new[] { OutputRouteBrivazo.GainAmplifierLeft }
				};
				audioRoutes.Add(audioRouteBrivazo);
			}

			if (dto.AuxInput.GainAmplifierRightOut)
			{
				var audioRouteBrivazo = new AudioRouteBrivazo
				{
					Input = InputRouteBrivazo.AuxInput,
					Outputs = new[] { OutputRouteBrivazo.GainAmplifierRight }
				};
				audioRoutes.Add(audioRouteBrivazo);
			}

			// A route is created only if at least one flag is set, so Outputs is never empty.
			// Outputs follow the order PrimaryHandset, SecondaryHandset, SelectedSpeaker. Example:
			// only SecondaryHandsetOut and SelectedSpeakerOut set gives Outputs [SecondaryHandset,
			// SelectedSpeaker].
			if (dto.LineInLeftInput.PrimaryHandsetOut || dto.LineInLeftInput.SecondaryHandsetOut || dto.LineInLeftInput.SelectedSpeakerOut)
			{
				var audioRouteBrivazo = new AudioRouteBrivazo
				{
					Input = InputRouteBrivazo.LineInLeft
				};

				var outputs = new List<OutputRouteBrivazo>();

				if (dto.LineInLeftInput.PrimaryHandsetOut)
					outputs.Add(OutputRouteBrivazo.PrimaryHandset);
				if (dto.LineInLeftInput.SecondaryHandsetOut)
					outputs.Add(OutputRouteBrivazo.SecondaryHandset);
				if (dto.LineInLeftInput.SelectedSpeakerOut)
					outputs.Add(OutputRouteBrivazo.SelectedSpeaker);

				audioRouteBrivazo.Outputs = outputs.ToArray();

				audioRoutes.Add(audioRouteBrivazo);
			}

			if (dto.LineInRightInput.UnselectedSpeakerOut)
			{
				var audioRouteBrivazo = new AudioRouteBrivazo
				{
					Input = InputRouteBrivazo.LineInRight,
					Outputs = new[] { OutputRouteBrivazo.UnselectedSpeaker }
				};
				audioRoutes.Add(audioRouteBrivazo);
			}

			// Same rule as LineInLeft: created only when at least one of its three flags is true,
			// with outputs in the same fixed order.
			if (dto.VolumeControlLeftInput.PrimaryHandsetOut || dto.VolumeControlLeftInput.SecondaryHandsetOut || dto.VolumeControlLeftInput.SelectedSpeakerOut)
			{
				var audioRouteBrivazo = new AudioRouteBrivazo
				{
					Input = InputRouteBrivazo.VolumeControlLeft
				};

				var outputs = new List<OutputRouteBrivazo>();

				if (dto.VolumeControlLeftInput.PrimaryHandsetOut)
					outputs.Add(OutputRouteBrivazo.PrimaryHandset);
				if (dto.VolumeControlLeftInput.SecondaryHandsetOut)
					outputs.Add(OutputRouteBrivazo.SecondaryHandset);
				if (dto.VolumeControlLeftInput.SelectedSpeakerOut)
					outputs.Add(OutputRouteBrivazo.SelectedSpeaker);

				audioRouteBrivazo.Outputs = outputs.ToArray();

				audioRoutes.Add(audioRouteBrivazo);
			}

			if (dto.VolumeControlRightInput.UnselectedSpeakerOut)
			{
				var audioRouteBrivazo = new AudioRouteBrivazo
				{
					Input = InputRouteBrivazo.VolumeControlRight,
					Outputs = new[] { OutputRouteBrivazo.UnselectedSpeaker }
				};
				audioRoutes.Add(audioRouteBrivazo);
			}

			// Each single-output input becomes a one-element route only when its one flag is true.
			if (dto.GainAmplifierLeftInput.LineOut)
			{
				var audioRouteBrivazo = new AudioRouteBrivazo
				{
					Input = InputRouteBrivazo.GainAmplifierLeft,
					Outputs = new[] { OutputRouteBrivazo.LineOut }
				};
				audioRoutes.Add(audioRouteBrivazo);
			}

			if (dto.GainAmplifierRightInput.LineOut)
			{
				var audioRouteBrivazo = new AudioRouteBrivazo
				{
					Input = InputRouteBrivazo.GainAmplifierRight,
					Outputs = new[] { OutputRouteBrivazo.LineOut }
				};
				audioRoutes.Add(audioRouteBrivazo);
			}

			// The routes come out in this order: PrimaryHandset, SecondaryHandset, AuxInput,
			// LineInLeft, LineInRight, VolumeControlLeft, VolumeControlRight, GainAmplifierLeft,
			// GainAmplifierRight. Any input with no flags set is skipped.
			return audioRoutes.ToArray();
		}
	}
}
