/*
 * Applies a batch of resource state transitions to the SIP channel entries held in _initInfo. For
 * each transition with a matching entry, it stores the new state, raises or clears the entry's
 * alarms, then dials or hangs up the channel's conference and updates channel selection and the
 * alarm service's selected mode by call type. The stored states persist across calls. When radio
 * SIP conferencing is kept on permanently, those states then decide whether sample recordings are
 * started or stopped for the whole set of channels.
 */
using NLog;
using Newtonsoft.Json;
using DalveFen.Core.Services.AlarmService;
using DalveFen.Core.Services.MessageService.Dtos;
using DalveFen.Core.Services.BrivazoService.Dtos;
using DalveFen.Core.Services.BrivazoService.Extensions;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Core.Services.RecordingService;
using LogLevel = NLog.LogLevel;

namespace DalveFen.Core.Services.BrivazoService
{
   public partial class BrivazoService : IBrivazoService
   {
      /// <summary>
      /// Transitions are handled in list order, and each one awaits its alarm and conference calls
      /// before the next begins, so a later transition for the same resource overrides an earlier
      /// one.
      /// </summary>
      private async Task ProcessTransitions(List<Transition> transitions)
      {
         // With debug resources enabled, the whole batch is dropped, including the recording step
         // at the end.
         if (_isDebugResourcesEnabled)
         {
            AddToLog(LogLevel.Error, "Debug resources are enabled");
            return;
         }

         if (_initInfo == null)
         {
            AddToLog(LogLevel.Error, "Invalid init information");
            return;
         }

         // The full batch is logged as indented JSON before any filtering, so skipped transitions
         // still appear in the log.
         AddToLog(LogLevel.Info, JsonConvert.SerializeObject(transitions, Formatting.Indented));

         foreach (var transition in transitions)
         {
            var info =
               _initInfo?.SipServerInfos.FirstOrDefault(si => si.OpResourceId == transition.OpResourceId);

            // Transitions whose resource id matches no configured SIP entry are skipped without
            // logging.
            if (info == null)
            {
               continue;
            }

            AddToLog(LogLevel.Info,
               $"Processing transition Op resource id:{transition.OpResourceId}, channel:{info.ChannelId}, call type:{transition.CurrentState.GetCallType()}");

            var sipInfo =
               _initInfo?.SipServerInfos.FirstOrDefault(si => si.OpResourceId == transition.OpResourceId);

            // An Undefined call type is logged and skipped before the state is stored, so the
            // entry keeps its previous state.
            if (sipInfo == null || transition.CurrentState.GetCallType() == CallType.Undefined)
            {
               AddToLog(LogLevel.Error,
                  $"Channel id:{sipInfo?.ChannelId}, current transition:{transition.CurrentState}, call Type:{transition.CurrentState.GetCallType()}");
               continue;
            }

            // The stored state feeds the non-idle check after the loop, so it must be written
            // before any early exit in the conference handling below.
            sipInfo.CurrentState = (int) transition.CurrentState;

            // Only RingingIn raises the channel alarm. Every other state clears both the ring
            // alarm and the DTMF alarm.
            if (transition.CurrentState == OpResourceState.RingingIn)
            {
               await _alarmService.AddAlarm(sipInfo.Alarm);
            }
            else
            {
               await _alarmService.RemoveAlarm(sipInfo.Alarm);
               await _alarmService.RemoveAlarm(sipInfo.DtmfAlarm);
            }

            // Notifying conferencing service about changes...
            var previousCallType = transition.PreviousState.GetCallType();

            if (transition.CurrentState.GetCallType() == CallType.Incoming)
            {
               // Resources of type other than 1 are dialled into the conference as soon as the
               // call is incoming, unless conferencing is permanent, and are always marked
               // unselected.
               if (info.CimResourceTypeId != 1)
               {
                  if (!_isRadioSipConferencingForever)
                  {
                     await DialConference(info.ChannelId);
                  }

                  // An incoming call on these resources leaves the channel unselected even after
                  // it is dialled into the conference.
                  await SetChannelUnselected(info.ChannelId);
               }
               else if (transition.PreviousState == OpResourceState.RingingIn &&
                        transition.CurrentState == OpResourceState.Answering)
               {
                  await DialConference(info.ChannelId);
               }
            }
            else if ((transition.CurrentState.GetCallType() == CallType.Outgoing) ||
                     (transition.CurrentState.GetCallType() == CallType.OnCall))
            {
               // Type 1 resources are dialled even when conferencing is permanent. Other types are
               // assumed to be in the conference already.
               if (!_isRadioSipConferencingForever ||
                   info.CimResourceTypeId == 1)
               {
                  await DialConference(info.ChannelId);
               }

               await SetChannelSelected(info.ChannelId);
               await _alarmService.SetSelectedMode(true);
            }
            else if (transition.CurrentState.GetCallType() == CallType.Idle)
            {
               // Going idle always hangs up the conference. Selected mode is cleared only when
               // leaving an outgoing or active call, which are the call types that set it.
               await HangupConference(info.ChannelId);

               switch (previousCallType)
               {
                  case CallType.Outgoing:
                  case CallType.OnCall:
                     await _alarmService.SetSelectedMode(false);
                     break;
               }
            }
            else if (transition.CurrentState.GetCallType() == CallType.OnHold)
            {
               // Channels already flagged unselected are not redialled when put on hold.
               if (!info.IsUnselected &&
                   (!_isRadioSipConferencingForever || info.CimResourceTypeId == 1))
               {
                  await DialConference(info.ChannelId);
               }

               // Outgoing, active and incoming calls all clear selected mode and unselect the
               // channel on hold. Other previous call types leave selection unchanged.
               switch (previousCallType)
               {
                  case CallType.Outgoing:
                  case CallType.OnCall:
                     await _alarmService.SetSelectedMode(false);
                     await SetChannelUnselected(info.ChannelId);
                     break;
                  case CallType.Incoming:
                     await _alarmService.SetSelectedMode(false);
                     await SetChannelUnselected(info.ChannelId);
                     break;
               }
            }
            else if (transition.CurrentState.GetCallType() == CallType.OnCallElsewhere)
            {
               // A call answered elsewhere always clears selected mode and unselects the channel,
               // whatever the previous call type.
               if (!info.IsUnselected &&
                   (!_isRadioSipConferencingForever || info.CimResourceTypeId == 1))
               {
                  await DialConference(info.ChannelId);
               }

               await _alarmService.SetSelectedMode(false);
               await SetChannelUnselected(info.ChannelId);
            }
         }

         // The check covers every configured channel, not just those in this batch. For example,
         // one channel still OnHold keeps recordings running after another channel goes Idle.
         if (_isRadioSipConferencingForever)
         {
            var hasCalls = _initInfo?.SipServerInfos?.Any(ch =>
               ((OpResourceState) ch.CurrentState).GetCallType() != CallType.Idle);

            // A null channel list gives null here, which counts as no calls and stops the enabled
            // recordings.
            if (hasCalls ?? false)
            {
               if (_initInfo?.IsAtaSampleRecordingEnabled ?? false)
               {
                  await _recordingService.StartChannelRecording(RecordingChannelType.Ata,
                     _initInfo.AtaSampleRecordingFirstChannel, _initInfo.AtaSampleRecordingChannelCount,
                     _initInfo.AtaSampleRecordingMaxSampleCount);
               }

               if (_initInfo?.IsVoipAgcSampleRecordingEnabled ?? false)
               {
                  // AGC and LEC recordings use a single configured channel and pass 0 for channel
                  // count and max sample count.
                  await _recordingService.StartChannelRecording(RecordingChannelType.Agc,
                     _initInfo.VoipAgcSampleRecordingChannel, 0, 0);
               }

               if (_initInfo?.IsVoipLecSampleRecordingEnabled ?? false)
               {
                  await _recordingService.StartChannelRecording(RecordingChannelType.Lec,
                     _initInfo.VoipLecSampleRecordingChannel, 0, 0);
               }
            }
            else
            {
               if (_initInfo?.IsAtaSampleRecordingEnabled ?? false)
               {
                  await _recordingService.StopChannelRecording(RecordingChannelType.Ata);
               }

               if (_initInfo?.IsVoipAgcSampleRecordingEnabled ?? false)
               {
                  await _recordingService.StopChannelRecording(RecordingChannelType.Agc);
               }

               if (_initInfo?.IsVoipLecSampleRecordingEnabled ?? false)
               {
                  await _recordingService.StopChannelRecording(RecordingChannelType.Lec);
               }
            }
         }
      }
   }
}
