/*
 * Pushes a requested set of audio gains to the hardware through the adapter and keeps the last
 * applied set in _brivazoAudioGain. Each gain is compared with the stored value, together with its
 * muted flag where it has one, and written only when it differs, unless initialize forces every
 * write. Codec channel gains go out first through SetCodecGain, then the Max9768 speaker gains,
 * then the four Tpa0712 gains. The first failing write ends the call with that error. Only when
 * every write succeeds is the stored set replaced and the new set sent through the message hub.
 */
using DalveFen.Infrastructure.Vocal;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Tester.Core.Services.Dtos;
using DalveFen.Tester.Core.Services.MessageHubService;

namespace DalveFen.Core.Services.BrivazoService;

public partial class BrivazoService : IBrivazoService
{
    /// <summary>
    /// Returns WrongParameter for a null request, the adapter's error from the first write that
    /// fails, or Success. With initialize false, only channels whose value or muted flag changed
    /// are written. With initialize true, all 29 adapter calls are made in order: 22 codec gains,
    /// the extra aux mic mute, two Max9768 gains and four Tpa0712 gains. That lets a caller drive
    /// the hardware to the requested state whatever the stored set holds. _brivazoAudioGain is read
    /// in every comparison, so it must be non-null before the first call.
    /// </summary>
    public async Task<ErrorType> SetBrivazoAudioGain(BrivazoAudioGain gain, bool initialize = false)
    {
        // A null request is rejected before any hardware write, so nothing changes on the device,
        // in the stored set or in the broadcast.
        if (gain == null)
            return ErrorType.WrongParameter;

        // A change in either the level or the muted flag triggers the write, because SetCodecGain
        // takes both together. For example, flipping only CodecVolumeControlLeftMuted from false
        // to true re-sends the unchanged level with the new flag, and no later block fires unless
        // its own values differ.
        if (_brivazoAudioGain.CodecVolumeControlLeft != gain.CodecVolumeControlLeft ||
            _brivazoAudioGain.CodecVolumeControlLeftMuted != gain.CodecVolumeControlLeftMuted ||
            initialize)
        {
            // The enum member is cast to int to select which codec channel the adapter writes;
            // every codec block below follows the same pattern with its own channel.
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.VolumeControlLeft,
                    gain.CodecVolumeControlLeft, gain.CodecVolumeControlLeftMuted);
            // Returning here leaves the channels already written in their new state while the
            // stored set still holds the old values. A later call then compares against those old
            // values and sends the same channels again.
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.CodecVolumeControlRight != gain.CodecVolumeControlRight ||
            _brivazoAudioGain.CodecVolumeControlRightMuted != gain.CodecVolumeControlRightMuted ||
            initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.VolumeControlRight,
                    gain.CodecVolumeControlRight, gain.CodecVolumeControlRightMuted);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.CodecPgaLeft != gain.CodecPgaLeft ||
            _brivazoAudioGain.CodecPgaLeftMuted != gain.CodecPgaLeftMuted ||
            initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.PgaLeft, gain.CodecPgaLeft,
                    gain.CodecPgaLeftMuted);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.CodecPgaRight != gain.CodecPgaRight ||
            _brivazoAudioGain.CodecPgaRightMuted != gain.CodecPgaRightMuted ||
            initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.PgaRight, gain.CodecPgaRight,
                    gain.CodecPgaRightMuted);
            if (result != ErrorType.Success)
                return result;
        }

        // The microphone input gains are handled like the PGA gains: one SetCodecGain call per
        // input, with the level and muted flag sent together.
        if (_brivazoAudioGain.CodecPrimaryMicrophone != gain.CodecPrimaryMicrophone ||
            _brivazoAudioGain.CodecPrimaryMicrophoneMuted != gain.CodecPrimaryMicrophoneMuted ||
            initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.PrimaryMicrophone, gain.CodecPrimaryMicrophone,
                    gain.CodecPrimaryMicrophoneMuted);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.CodecSecondaryMicrophone != gain.CodecSecondaryMicrophone ||
            _brivazoAudioGain.CodecSecondaryMicrophoneMuted != gain.CodecSecondaryMicrophoneMuted ||
            initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.SecondaryMicrophone,
                    gain.CodecSecondaryMicrophone, gain.CodecSecondaryMicrophoneMuted);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.CodecAuxMicrophone != gain.CodecAuxMicrophone ||
            _brivazoAudioGain.CodecAuxMicrophoneMuted != gain.CodecAuxMicrophoneMuted ||
            initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.AuxMicrophone, gain.CodecAuxMicrophone,
                    gain.CodecAuxMicrophoneMuted);
            if (result != ErrorType.Success)
                return result;
            // After the aux microphone gain is written, MuteCodecAuxMic3L is also called. It sits
            // inside this block, so it runs only when the aux gain or its flag changed, or on
            // initialize. A failure here also ends the call before the stored set is updated.
            result = await _brivazoAdapter.MuteCodecAuxMic3L();
            if (result != ErrorType.Success)
                return result;
        }

        // The Ldac, Lpc, Rdac and Rpc routing gains each have their own channel and muted flag and
        // are written in the fixed order below. A failure at any one of them skips all later
        // writes, including the amplifier gains.
        if (_brivazoAudioGain.CodecLdacToPrimaryHandset != gain.CodecLdacToPrimaryHandset ||
            _brivazoAudioGain.CodecLdacToPrimaryHandsetMuted != gain.CodecLdacToPrimaryHandsetMuted ||
            initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.LdacToPrimaryHandset,
                    gain.CodecLdacToPrimaryHandset, gain.CodecLdacToPrimaryHandsetMuted);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.CodecLpcToPrimaryHandset != gain.CodecLpcToPrimaryHandset ||
            _brivazoAudioGain.CodecLpcToPrimaryHandsetMuted != gain.CodecLpcToPrimaryHandsetMuted || initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.LpcToPrimaryHandset, gain.CodecLpcToPrimaryHandset,
                    gain.CodecLpcToPrimaryHandsetMuted);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.CodecLdacToSecondaryHandset != gain.CodecLdacToSecondaryHandset ||
            _brivazoAudioGain.CodecLdacToSecondaryHandsetMuted != gain.CodecLdacToSecondaryHandsetMuted ||
            initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.LdacToSecondaryHandset,
                    gain.CodecLdacToSecondaryHandset, gain.CodecLdacToSecondaryHandsetMuted);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.CodecLpcToSecondaryHandset != gain.CodecLpcToSecondaryHandset ||
            _brivazoAudioGain.CodecLpcToSecondaryHandsetMuted != gain.CodecLpcToSecondaryHandsetMuted || initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.LpcToSecondaryHandset,
                    gain.CodecLpcToSecondaryHandset, gain.CodecLpcToSecondaryHandsetMuted);
            if (result != ErrorType.Success)
                return result;
        }

        // The left and right PGA to PC output gains are independent channels, so changing one side
        // leaves the other side's write skipped.
        if (_brivazoAudioGain.CodecLeftPgaToPcOutput != gain.CodecLeftPgaToPcOutput ||
            _brivazoAudioGain.CodecLeftPgaToPcOutputMuted != gain.CodecLeftPgaToPcOutputMuted || initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.LeftPgaToPcOutput, gain.CodecLeftPgaToPcOutput,
                    gain.CodecLeftPgaToPcOutputMuted);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.CodecRightPgaToPcOutput != gain.CodecRightPgaToPcOutput ||
            _brivazoAudioGain.CodecRightPgaToPcOutputMuted != gain.CodecRightPgaToPcOutputMuted || initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.RightPgaToPcOutput,
                    gain.CodecRightPgaToPcOutput,
                    gain.CodecRightPgaToPcOutputMuted);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.CodecLdacToSelectedSpeaker != gain.CodecLdacToSelectedSpeaker ||
            _brivazoAudioGain.CodecLdacToSelectedSpeakerMuted != gain.CodecLdacToSelectedSpeakerMuted || initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.LdacToSelectedSpeaker,
                    gain.CodecLdacToSelectedSpeaker, gain.CodecLdacToSelectedSpeakerMuted);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.CodecLpcToSelectedSpeaker != gain.CodecLpcToSelectedSpeaker ||
            _brivazoAudioGain.CodecLpcToSelectedSpeakerMuted != gain.CodecLpcToSelectedSpeakerMuted || initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.LpcToSelectedSpeaker,
                    gain.CodecLpcToSelectedSpeaker, gain.CodecLpcToSelectedSpeakerMuted);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.CodecRdacToUnselectedSpeaker != gain.CodecRdacToUnselectedSpeaker ||
            _brivazoAudioGain.CodecRdacToUnselectedSpeakerMuted != gain.CodecRdacToUnselectedSpeakerMuted || initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.RdacToUnselectedSpeaker,
                    gain.CodecRdacToUnselectedSpeaker, gain.CodecRdacToUnselectedSpeakerMuted);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.CodecRpcToUnselectedSpeaker != gain.CodecRpcToUnselectedSpeaker ||
            _brivazoAudioGain.CodecRpcToUnselectedSpeakerMuted != gain.CodecRpcToUnselectedSpeakerMuted || initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.RpcToUnselectedSpeaker,
                    gain.CodecRpcToUnselectedSpeaker, gain.CodecRpcToUnselectedSpeakerMuted);
            if (result != ErrorType.Success)
                return result;
        }

        // The output-stage codec gains follow the routing gains. As in every codec block, the
        // order matters only for which writes have already happened when one fails.
        if (_brivazoAudioGain.CodecPrimaryHandsetOutput != gain.CodecPrimaryHandsetOutput ||
            _brivazoAudioGain.CodecPrimaryHandsetOutputMuted != gain.CodecPrimaryHandsetOutputMuted || initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.PrimaryHandsetOutput,
                    gain.CodecPrimaryHandsetOutput, gain.CodecPrimaryHandsetOutputMuted);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.CodecSecondaryHandsetOutput != gain.CodecSecondaryHandsetOutput ||
            _brivazoAudioGain.CodecSecondaryHandsetOutputMuted != gain.CodecSecondaryHandsetOutputMuted || initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.SecondaryHandsetOutput,
                    gain.CodecSecondaryHandsetOutput, gain.CodecSecondaryHandsetOutputMuted);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.CodecLineOutput != gain.CodecLineOutput ||
            _brivazoAudioGain.CodecLineOutputMuted != gain.CodecLineOutputMuted || initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.CodecLineOutput, gain.CodecLineOutput,
                    gain.CodecLineOutputMuted);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.CodecSelectedSpeakerOutput != gain.CodecSelectedSpeakerOutput ||
            _brivazoAudioGain.CodecSelectedSpeakerOutputMuted != gain.CodecSelectedSpeakerOutputMuted || initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.SelectedSpeakerOutput,
                    gain.CodecSelectedSpeakerOutput, gain.CodecSelectedSpeakerOutputMuted);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.CodecUnselectedSpeakerOutput != gain.CodecUnselectedSpeakerOutput ||
            _brivazoAudioGain.CodecUnselectedSpeakerOutputMuted != gain.CodecUnselectedSpeakerOutputMuted || initialize)
        {
            var result =
                await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.UnselectedSpeakerOutput,
                    gain.CodecUnselectedSpeakerOutput, gain.CodecUnselectedSpeakerOutputMuted);
            if (result != ErrorType.Success)
                return result;
        }

        // The Max9768 and Tpa0712 gains have no muted flag, so only the value is compared. Each
        // has its own adapter method instead of a channel number passed to SetCodecGain.
        if (_brivazoAudioGain.Max9768SelectedSpeaker != gain.Max9768SelectedSpeaker || initialize)
        {
            var result = await _brivazoAdapter.SetMax9768SelectedSpeakerGain(gain.Max9768SelectedSpeaker);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.Max9768UnselectedSpeaker != gain.Max9768UnselectedSpeaker || initialize)
        {
            var result = await _brivazoAdapter.SetMax9768UnselectedSpeakerGain(gain.Max9768UnselectedSpeaker);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.Tpa0712LineOut != gain.Tpa0712LineOut || initialize)
        {
            var result = await _brivazoAdapter.SetTpa0712LineOutGain(gain.Tpa0712LineOut);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.Tpa0712Aux != gain.Tpa0712Aux || initialize)
        {
            var result = await _brivazoAdapter.SetTpa0712AuxGain(gain.Tpa0712Aux);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.Tpa0712PrimaryHandset != gain.Tpa0712PrimaryHandset || initialize)
        {
            // The handset amplifier setters take a second argument, and it is always passed as
            // false here.
            var result = await _brivazoAdapter.SetTpa0712PrimaryHandsetGain(gain.Tpa0712PrimaryHandset, false);
            if (result != ErrorType.Success)
                return result;
        }

        if (_brivazoAudioGain.Tpa0712SecondaryHandset != gain.Tpa0712SecondaryHandset || initialize)
        {
            var result = await _brivazoAdapter.SetTpa0712SecondaryHandsetGain(gain.Tpa0712SecondaryHandset, false);
            if (result != ErrorType.Success)
                return result;
        }

        // The stored set is replaced only after every needed write succeeded, so it reflects what
        // the hardware was last fully set to. Later calls compare against this request.
        _brivazoAudioGain = gain;
        // Listeners are notified only on full success, and they receive the set that was just
        // stored.
        await _messageHubService.SendBrivazoAudioGain(_brivazoAudioGain);
        // Success is also returned when nothing differed and initialize was false. In that case no
        // adapter call is made, yet the stored set is still replaced and the unchanged values are
        // broadcast again.
        return ErrorType.Success;
    }
}
