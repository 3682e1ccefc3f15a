/*
 * Keeps the latest known board state for each category in memory and pushes it to every connected
 * SignalR web client. Each public Send method logs the change, updates its snapshot and then calls
 * SendHubMessageToClients, which picks the snapshot that matches the HubMethodName and broadcasts
 * it under the enum's name. Input changes edit fields of one shared InputStatus, so every
 * InputStatusChanged message carries all input values received so far. LEDs, outputs, gains,
 * levels and SIP data are replaced whole by the caller's object. ClientConnected and
 * ClientDisconnected keep the connection map that IsAnyWebClientConnected counts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using DalveFen.Logger.Core.Services;
using DalveFen.Tester.Core.Hubs;
using DalveFen.Tester.Core.Services.Dtos;

namespace DalveFen.Tester.Core.Services.MessageHubService
{
    /// <summary>
    /// A service that shown Brivazo status to Web
    /// </summary>
    public class MessageHubService : IMessageHubService
    {
        #region fields

        /// <summary>
        /// Hub context that lets this service broadcast to clients from outside a hub method.
        /// </summary>
        private readonly IHubContext<MessageHub> _hub;
        private readonly ILoggingService _loggingService;
        /// <summary>
        /// Maps each connection id to the user identifier the hub reported for it; only its count
        /// is read, by IsAnyWebClientConnected.
        /// </summary>
        private readonly Dictionary<string, string> _hubConnectionIds = new();

        /// <summary>
        /// Created once and changed in place, never replaced, so it gathers both Brivazo and Opra
        /// input values; a field not yet reported keeps its default, null for volumes and false for
        /// buttons.
        /// </summary>
        private readonly InputStatus _inputStatus;
        /// <summary>
        /// These snapshots are swapped for the caller's object on each Send call, so each broadcast
        /// carries exactly the latest object passed in.
        /// </summary>
        private LedStatus _ledStatus;
        private OutputStatus _outputStatus;
        private BrivazoAudioGain _brivazoAudioGain;
        private OpraAudioGain _opraAudioGain;
        /// <summary>
        /// Null until its Send method runs; that method assigns it before broadcasting, so clients
        /// get null only if the caller passes null.
        /// </summary>
        private AudioLevel _audioLevel;
        /// <summary>
        /// Broadcast as a whole array under AudioRouteChanged; it starts with 11 null slots.
        /// </summary>
        private AudioRouteBrivazo[] _audioRoute;
        /// <summary>
        /// Both SIP snapshots start as null and are set by their own Send methods before being
        /// broadcast.
        /// </summary>
        private SipStatus[] _sipChannelsStatus;
        private ChannelInfo[] _sipChannelsInfo;
        private RemoteAlarmStatus _remoteAlarmStatus;
        /// <summary>
        /// Used only to format log text: camelCase names, indented, and null properties omitted, so
        /// a LedStatus with only SelectedRedLed = true logs as {"selectedRedLed": true}.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        #endregion

        #region ctor

        /// <summary>
        /// Creates the hub and logging links, the empty snapshots and the log serializer settings.
        /// </summary>
        public MessageHubService(IHubContext<MessageHub> hub, ILoggingService loggingService)
        {
            _hub = hub;
            _loggingService = loggingService;
            _inputStatus = new InputStatus();
            _ledStatus = new LedStatus();
            _outputStatus = new OutputStatus();
            _brivazoAudioGain = new BrivazoAudioGain();
            _opraAudioGain = new OpraAudioGain();
            _audioRoute = new AudioRouteBrivazo[11];//10 dantes + power
            _jsonSerializerSettings = new JsonSerializerSettings()
            {
                ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
            };
            // This object and _inputStatus must exist before any Send call, because their Send
            // methods set a property on them instead of replacing them and would fail on null.
            _remoteAlarmStatus = new RemoteAlarmStatus();
        }

        #endregion

        #region Public

        /// <summary>
        /// Records the connection; the ContainsKey check turns a repeated call with the same id
        /// into a no-op, because Dictionary.Add throws on a duplicate key, and the first user
        /// identifier stored is kept.
        /// </summary>
        public void ClientConnected(HubCallerContext context)
        {
            AddToLog(LogLevel.Info, $"Hub client connected {context.ConnectionId}");
            if (!_hubConnectionIds.ContainsKey(context.ConnectionId)) _hubConnectionIds.Add(context.ConnectionId, context.UserIdentifier);
        }

        /// <summary>
        /// Removes the connection; an id that was never recorded is ignored.
        /// </summary>
        public void ClientDisconnected(HubCallerContext context)
        {
            AddToLog(LogLevel.Info, $"Hub client disconnected {context.ConnectionId}");
            if (_hubConnectionIds.ContainsKey(context.ConnectionId)) _hubConnectionIds.Remove(context.ConnectionId);
        }

        /// <summary>
        /// Counts the tracked connections and logs the count on every call, e.g. with two entries
        /// it logs "2 hub client is connected" and returns true.
        /// </summary>
        public bool IsAnyWebClientConnected()
        {
            var connected = _hubConnectionIds.Count;
            AddToLog(LogLevel.Info, $"{connected} hub client is connected");
            return connected > 0;
        }

        /// <summary>
        /// Stores the volume as text, e.g. 42 becomes "42", then broadcasts the whole InputStatus.
        /// Like every Send method here it returns true once the broadcast completes; a failed
        /// broadcast surfaces as an exception from the awaited task, not as false.
        /// </summary>
        public async Task<bool> SendBrivazoSelectedVolume(int value)
        {
            AddToLog(LogLevel.Trace, $"Selected volume changed. volume:{value}");
            _inputStatus.SelectedVolume = value.ToString();
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        public async Task<bool> SendBrivazoUnselectedVolume(int value)
        {
            AddToLog(LogLevel.Trace, $"Unselected volume changed. volume:{value}");
            _inputStatus.UnselectedVolume = value.ToString();
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        /// <summary>
        /// Each button, pedal, PTT and hook method below sets one bool on the shared InputStatus
        /// and then broadcasts the full object, so clients see the new value together with all
        /// others.
        /// </summary>
        public async Task<bool> SendBrivazoSelectedButtonStatus(bool status)
        {
            AddToLog(LogLevel.Trace, $"Selected button status changed. status:{status}");
            _inputStatus.SelectedButton = status;
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        public async Task<bool> SendBrivazoUnselectedButtonStatus(bool status)
        {
            AddToLog(LogLevel.Trace, $"Unselected button status changed. status:{status}");
            _inputStatus.UnselectedButton = status;
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        public async Task<bool> SendBrivazoFootPedalStatus(bool status)
        {
            AddToLog(LogLevel.Trace, $"Foot pedal detected changed. status:{status}");
            _inputStatus.FootPedal = status;
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        public async Task<bool> SendBrivazoFootPedalPttStatus(bool status)
        {
            AddToLog(LogLevel.Trace, $"Foot pedal ptt status changed. status:{status}");
            _inputStatus.FootPedalPtt = status;
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        public async Task<bool> SendBrivazoAuxPttStatus(bool status)
        {
            AddToLog(LogLevel.Trace, $"Aux ptt status changed. status:{status}");
            _inputStatus.AuxPtt = status;
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        public async Task<bool> SendBrivazoPrimaryHandsetPttStatus(bool status)
        {
            AddToLog(LogLevel.Trace, $"Primary handset ptt status changed. status:{status}");
            _inputStatus.PrimaryHandsetPtt = status;
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        public async Task<bool> SendBrivazoSecondaryHandsetPttStatus(bool status)
        {
            AddToLog(LogLevel.Trace, $"Secondary handset ptt status changed. status:{status}");
            _inputStatus.SecondaryHandsetPtt = status;
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        public async Task<bool> SendBrivazoPrimaryHandsetHookStatus(bool status)
        {
            AddToLog(LogLevel.Trace, $"Primary handset hook status changed. status:{status}");
            _inputStatus.PrimaryHandsetHookState = status;
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        public async Task<bool> SendBrivazoSecondaryHandsetHookStatus(bool status)
        {
            AddToLog(LogLevel.Trace, $"Secondary handset hook status changed. status:{status}");
            _inputStatus.SecondaryHandsetHookState = status;
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        /// <summary>
        /// Keeps the caller's object by reference, not a copy, so a later change to it by the
        /// caller shows up in the next LedStatusChanged broadcast; the log line is serialized
        /// first, with null properties left out.
        /// </summary>
        public async Task<bool> SendBrivazoLedStatus(LedStatus status)
        {
            AddToLog(LogLevel.Trace, $"Led status changed. status:{JsonConvert.SerializeObject(status, _jsonSerializerSettings)}");
            _ledStatus = status;
            await SendHubMessageToClients(HubMethodName.LedStatusChanged);
            return true;
        }

        /// <summary>
        /// Shares _outputStatus and OutputStatusChanged with SendOpraOutputStatus, so whichever of
        /// the two ran last decides what clients receive.
        /// </summary>
        public async Task<bool> SendBrivazoOutputStatus(OutputStatus status)
        {
            AddToLog(LogLevel.Trace, $"Output status changed. status:{JsonConvert.SerializeObject(status, _jsonSerializerSettings)}");
            _outputStatus = status;
            await SendHubMessageToClients(HubMethodName.OutputStatusChanged);
            return true;
        }

        /// <summary>
        /// Replaces the whole gain set; the Opra gain method writes the same log text, so only the
        /// hub method name tells the two apart.
        /// </summary>
        public async Task<bool> SendBrivazoAudioGain(BrivazoAudioGain gain)
        {
            AddToLog(LogLevel.Trace, $"Audio gain changed. gain:{JsonConvert.SerializeObject(gain, _jsonSerializerSettings)}");
            _brivazoAudioGain = gain;
            await SendHubMessageToClients(HubMethodName.BrivazoAudioGainChanged);
            return true;
        }

        public async Task<bool> SendOpraAudioGain(OpraAudioGain gain)
        {
            AddToLog(LogLevel.Trace, $"Audio gain changed. gain:{JsonConvert.SerializeObject(gain, _jsonSerializerSettings)}");
            _opraAudioGain = gain;
            await SendHubMessageToClients(HubMethodName.OpraAudioGainChanged);
            return true;
        }

        /// <summary>
        /// Replaces the stored level set by reference and broadcasts it under AudioLevelChanged.
        /// </summary>
        public async Task<bool> SendBrivazoAudioPowerLevel(AudioLevel level)
        {
            AddToLog(LogLevel.Trace, $"Audio power changed. gain:{JsonConvert.SerializeObject(level, _jsonSerializerSettings)}");
            _audioLevel = level;
            await SendHubMessageToClients(HubMethodName.AudioLevelChanged);
            return true;
        }

        /// <summary>
        /// ToArray copies the list into a new array, so later changes to the caller's list do not
        /// alter the snapshot; a null list makes this call throw after the log line is written.
        /// </summary>
        public async Task<bool> SendBrivazoSipChannelsStatus(List<SipStatus> sipChannelStatusList)
        {
            AddToLog(LogLevel.Trace, $"Sip channels status changed. status:{JsonConvert.SerializeObject(sipChannelStatusList, _jsonSerializerSettings)}");
            _sipChannelsStatus = sipChannelStatusList.ToArray();
            await SendHubMessageToClients(HubMethodName.SipChannelsStatusChanged);
            return true;
        }

        /// <summary>
        /// Unlike the status list, the array is stored as given, so later edits to its elements by
        /// the caller show in the next broadcast.
        /// </summary>
        public async Task<bool> SendBrivazoSipChannelsInfo(ChannelInfo[] sipChannelInfoList)
        {
            AddToLog(LogLevel.Trace, $"Sip channels info changed. status:{JsonConvert.SerializeObject(sipChannelInfoList, _jsonSerializerSettings)}");
            _sipChannelsInfo = sipChannelInfoList;
            await SendHubMessageToClients(HubMethodName.SipChannelsInfoChanged);
            return true;
        }

        /// <summary>
        /// The three LCD button methods follow the same set-one-bool-and-broadcast steps as the
        /// other inputs.
        /// </summary>
        public async Task<bool> SendBrivazoLcdUpButtonStatus(bool status)
        {
            AddToLog(LogLevel.Trace, $"Lcd Up button changed. status:{status}");
            _inputStatus.LcdUpButton = status;
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        public async Task<bool> SendBrivazoLcdCenterButtonStatus(bool status)
        {
            AddToLog(LogLevel.Trace, $"Lcd Center button changed. status:{status}");
            _inputStatus.LcdCenterButton = status;
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        public async Task<bool> SendBrivazoLcdDownButtonStatus(bool status)
        {
            AddToLog(LogLevel.Trace, $"Lcd Down button changed. status:{status}");
            _inputStatus.LcdDownButton = status;
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        /// <summary>
        /// Sets only IsPlaying on the shared RemoteAlarmStatus; any other properties keep their
        /// earlier values.
        /// </summary>
        public async Task<bool> SendOpraRemoteAlarmStatus(bool isPlaying)
        {
            AddToLog(LogLevel.Trace, $"Remote alarm status changed. Playing:{isPlaying}");
            _remoteAlarmStatus.IsPlaying = isPlaying;
            await SendHubMessageToClients(HubMethodName.RemoteAlarmStatusChanged);
            return true;
        }

        /// <summary>
        /// Stored as text the same way as the Brivazo volumes, e.g. 5 becomes "5".
        /// </summary>
        public async Task<bool> SendOpraAuxVolume(int value)
        {
            AddToLog(LogLevel.Trace, $"Aux volume changed. volume:{value}");
            _inputStatus.AuxVolume = value.ToString();
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        /// <summary>
        /// Writes the same field and hub method as SendBrivazoOutputStatus, replacing whatever that
        /// method stored.
        /// </summary>
        public async Task<bool> SendOpraOutputStatus(OutputStatus status)
        {
            AddToLog(LogLevel.Trace, $"Output status changed. status:{JsonConvert.SerializeObject(status, _jsonSerializerSettings)}");
            _outputStatus = status;
            await SendHubMessageToClients(HubMethodName.OutputStatusChanged);
            return true;
        }

        public async Task<bool> SendOpraAuxButtonStatus(bool status)
        {
            AddToLog(LogLevel.Trace, $"Aux button status changed. status:{status}");
            _inputStatus.AuxButton = status;
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        public async Task<bool> SendOpraSwitchStatus(bool status)
        {
            AddToLog(LogLevel.Trace, $"OPRA switch status changed. status:{status}");
            _inputStatus.OpraSwitch = status;
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        /// <summary>
        /// Input 1 and input 2 are kept in Detect1 and Detect2 of InputStatus.
        /// </summary>
        public async Task<bool> SendOpraInput1Status(bool status)
        {
            AddToLog(LogLevel.Trace, $"OPRA input 1 status changed. status:{status}");
            _inputStatus.Detect1 = status;
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        public async Task<bool> SendOpraInput2Status(bool status)
        {
            AddToLog(LogLevel.Trace, $"OPRA input 2 status changed. status:{status}");
            _inputStatus.Detect2 = status;
            await SendHubMessageToClients(HubMethodName.InputStatusChanged);
            return true;
        }

        #endregion

        #region Private

        /// <summary>
        /// An if-else chain maps each HubMethodName to its snapshot and sends it to all hub
        /// clients, not only those recorded in the connection map. The client-side method name is
        /// the enum's text, e.g. HubMethodName.LedStatusChanged is sent as "LedStatusChanged", and
        /// a value not listed here sends nothing.
        /// </summary>
        private async Task SendHubMessageToClients(HubMethodName methodName)
        {
            if (methodName == HubMethodName.InputStatusChanged)
            {
                await _hub.Clients.All.SendAsync(methodName.ToString(), _inputStatus);
            }
            else if (methodName == HubMethodName.LedStatusChanged)
            {
                await _hub.Clients.All.SendAsync(methodName.ToString(), _ledStatus);
            }
            else if (methodName == HubMethodName.OutputStatusChanged)
            {
                await _hub.Clients.All.SendAsync(methodName.ToString(), _outputStatus);
            }
            else if (methodName == HubMethodName.BrivazoAudioGainChanged)
            {
                await _hub.Clients.All.SendAsync(methodName.ToString(), _brivazoAudioGain);
            }
            else if (methodName == HubMethodName.OpraAudioGainChanged)
            {
                await _hub.Clients.All.SendAsync(methodName.ToString(), _opraAudioGain);
            }
            else if (methodName == HubMethodName.AudioRouteChanged)
            {
                await _hub.Clients.All.SendAsync(methodName.ToString(), _audioRoute);
            }
            else if (methodName == HubMethodName.AudioLevelChanged)
            {
                await _hub.Clients.All.SendAsync(methodName.ToString(), _audioLevel);
            }
            else if (methodName == HubMethodName.SipChannelsStatusChanged)
            {
                await _hub.Clients.All.SendAsync(methodName.ToString(), _sipChannelsStatus);
            }
            else if (methodName == HubMethodName.SipChannelsInfoChanged)
            {
                await _hub.Clients.All.SendAsync(methodName.ToString(), _sipChannelsInfo);
            }
            else if (methodName == HubMethodName.RemoteAlarmStatusChanged)
            {
                await _hub.Clients.All.SendAsync(methodName.ToString(), _remoteAlarmStatus);
            }
        }
        
        /// <summary>
        /// Passes this service as the log source so entries can be traced back to it.
        /// </summary>
        private void AddToLog(LogLevel level, string message) => _loggingService.AddToLog(this, level, message);

        #endregion
    }
}
