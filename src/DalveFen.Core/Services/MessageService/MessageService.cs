/*
 * Connects the device to a SignalR hub at the configured Artemis service URL. It turns each
 * incoming JSON message into one of its typed events and sends outgoing status messages built from
 * change records. Initialize must run first to build the connection and its reconnect handlers,
 * then Connect registers the "ReceiveMessage" callback and starts it, and Disconnect disposes it.
 * The group list last passed to JoinGroups is kept and joined again after a reconnect, after a
 * restart from the Closed handler and after an UpdateConfig message. Incoming JSON is read with
 * Newtonsoft and a MessageBaseConverter, while outgoing JSON is written with System.Text.Json in
 * camel case.
 */
using Newtonsoft.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using NLog;
using DalveFen.Core.Services.MessageService.Converter;
using DalveFen.Core.Services.MessageService.Dtos;
using DalveFen.Core.Services.MessageService.Messages;
using DalveFen.Core.Services.MessageService.Requests;
using DalveFen.Logger.Core.Services;
using DalveFen.Core.Services.Artemis.Dtos;
using DalveFen.Core.Services.FrontPanelService;
using DalveFen.Core.Services.MessageService.Policies;
using DalveFen.Core.Services.BrivazoService.Dtos;
using DalveFen.Core.Services.RemoteAlarmService.Dtos;
using DalveFen.Infrastructure.System;
using AutoMapper;

namespace DalveFen.Core.Services.MessageService;

/// <summary>
/// Holds at most one hub connection at a time, and each Initialize call replaces it with a newly
/// built one.
/// </summary>
public class MessageService : IMessageService
{
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Null until Initialize builds it. Connect, Disconnect and SendMessage return false while it
    /// is null.
    /// </summary>
    private HubConnection? _connection;
    private readonly ILoggingService _loggingService;
    private readonly IFrontPanelService _frontPanelService;
    private readonly ISystemAdapter _systemAdapter;
    private readonly IMapper _mapper;
    
    /// <summary>
    /// OnConnected is raised from JoinGroups and the other events from ReceiveMessage. An event
    /// with no subscriber means its message is consumed and dropped.
    /// </summary>
    public event OnConnectedHandler? OnConnected;
    public event OnOpTransitionsReceivedHandler? OnOpTransitionsReceived;
    public event OnOpMasterVolumeChangedReceivedHandler? OnOpVolumeChangedReceived;
    public event OnUpdateConfigHandler? OnUpdateConfigReceived;
    public event OnRestartAppHandler? OnRestartAppReceived;
    public event OnRestartDeviceHandler? OnRestartDeviceReceived;
    public event OnUpdateAppHandler? OnUpdateAppReceived;
    public event OnUpdateOsHandler? OnUpdateOsReceived;
    public event OnUploadLogsHandler? OnUploadLogsReceived;
    public event OnStartEmailAlertReceivedHandler? OnStartEmailAlertReceived;
    public event OnStopEmailAlertReceivedHandler? OnStopEmailAlertReceived;
    public event OnLinkedOpDisconnectedReceivedHandler? OnLinkedOpDisconnectedReceived;
    public event OnStartAlertHandler? OnStartAlert;
    public event OnStopAlertHandler? OnStopAlert;
    public event OnStartRemoteAlertReceivedHandler? OnStartRemoteAlertReceived;
    public event OnStopRemoteAlertReceivedHandler? OnStopRemoteAlertReceived;
    public event OnChangeRelayStateReceivedHandler? OnChangeRelayStateReceived;

    /// <summary>
    /// JoinGroups stores the caller's list object itself, not a copy, so Clear in Disconnect
    /// empties that same list.
    /// </summary>
    private List<string> _signalRGroupNames = new List<string>();

    public MessageService(IConfiguration configuration, IFrontPanelService frontPanelService, ILoggingService loggingService, ISystemAdapter systemAdapter, IMapper mapper)
    {
        _configuration = configuration;
        _loggingService = loggingService;
        _frontPanelService = frontPanelService;
        _systemAdapter = systemAdapter;
        _mapper = mapper;
    }
        
    /// <summary>
    /// Returns false only when Artemis:ServiceUrl is missing or empty. Otherwise it returns true
    /// after building the connection, without connecting. A URL ending in "api" becomes
    /// "api/message-hub", and one already ending in "api/" gets only "message-hub" appended.
    /// </summary>
    public async Task<bool> Initialize(int clientId)
    {
        var artemisServiceUrl = _configuration["Artemis:ServiceUrl"];

        if (string.IsNullOrEmpty(artemisServiceUrl))
            return false;

        if (!artemisServiceUrl.EndsWith('/'))
            artemisServiceUrl += "/";

        artemisServiceUrl += "message-hub";
            
        // The OS version is awaited here so that it is ready when the header lambda below runs.
        var osVersion = await _systemAdapter.GetOsVersion();
        // Version can be null when the assembly has none, and the null is then passed on to the
        // log line and the header.
        var appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString();
        
        AddToLog(LogLevel.Info, "Current versions signalR Header App:" + appVersion + " OS:" + osVersion);

        // Automatic reconnect with SignalRRetryPolicy covers drops while connected. Closed fires
        // once the connection has ended for good, for example after those retries stop.
        _connection = new HubConnectionBuilder()
            .WithUrl(artemisServiceUrl, options =>
            {
                options.Headers.Add("X-Client-Id", clientId.ToString());
                options.Headers.Add("X-Client-Ip", _systemAdapter.GetIpAddress());
                options.Headers.Add("X-Client-Version", appVersion);
                options.Headers.Add("X-Os-Image-Version", osVersion);
            })
            .WithAutomaticReconnect(new SignalRRetryPolicy(_loggingService))
            .Build();

        // Retries StartAsync until it succeeds and then joins the stored groups again. Each failed
        // attempt is logged and sets the front panel to disconnected. The lambda uses the
        // _connection field, so it works on whichever connection that field holds when it runs.
        _connection.Closed += async (_) =>
        {
            _loggingService.AddToLog(this, LogLevel.Error, "SignalR disconnected start connecting again...");
            while (true)
            {
                // Next(0, 5) returns 0 to 4, so each wait is a whole number of seconds from 0 to
                // 4000 ms. Clients closed at the same moment therefore do not all retry together.
                await Task.Delay(new Random().Next(0, 5) * 1000);
                try
                {
                    await _connection.StartAsync();
                    break;
                }
                catch (ObjectDisposedException)
                {
                    // Leaves the handler without joining any groups again.
                    return; // closed by Disconnect
                }
                catch (Exception e)
                {
                    AddToLog(LogLevel.Error, $"Error connecting to SignalR hub: {e.Message}");
                    await _frontPanelService.SignalRConnected(false);
                }
            }
            await JoinGroups(_signalRGroupNames);
        };

        // Marks the front panel as disconnected while the automatic reconnect policy is retrying.
        _connection.Reconnecting += async (_) =>
        {
            await Task.Run(() => AddToLog(LogLevel.Info, "SignalR re-connecting"));
            await _frontPanelService.SignalRConnected(false);
        };

        // SignalR group membership belongs to a connection id and is not kept across a reconnect,
        // so the stored groups are joined again. That join also sets the front panel to connected
        // and raises OnConnected.
        _connection.Reconnected += async (_) =>
        {
            await Task.Run(() => AddToLog(LogLevel.Info, "SignalR re-connected"));
            await JoinGroups(_signalRGroupNames);
        };

        return true;
    }

    /// <summary>
    /// Tries the message types in a fixed order, parsing the whole JSON as each one and checking
    /// TypeId. The first match raises its event and stops the search. A message matching none of
    /// the 15 types is dropped without a log entry beyond the receive line. Exceptions from parsing
    /// or from any handler are logged and swallowed here, so they never reach the hub callback.
    /// </summary>
    private async Task ReceiveMessage(string jsonMessage)
    {
        try
        {
            AddToLog(LogLevel.Info, $"Received SignalR Message: {jsonMessage}");

            var messageOpResourcesTransitioned = JsonConvert.DeserializeObject<OpResourcesTransitioned>(jsonMessage,
                new MessageBaseConverter());

            if (messageOpResourcesTransitioned != null &&
                messageOpResourcesTransitioned.TypeId == MessageType.OpResourcesTransitioned)
            {
                if (OnOpTransitionsReceived != null)
                    await OnOpTransitionsReceived(messageOpResourcesTransitioned.Transitions);

                return;
            }

            var messageOpVolumeChanged = JsonConvert.DeserializeObject<OpVolumeChanged>(jsonMessage,
                    new MessageBaseConverter());

            if (messageOpVolumeChanged != null && messageOpVolumeChanged.TypeId == MessageType.VolumeChanged)
            {
                // A VolumeChanged message with null Volumes still ends the search, but no event is
                // raised.
                if (messageOpVolumeChanged.Volumes != null && OnOpVolumeChangedReceived != null)
                    await OnOpVolumeChangedReceived(messageOpVolumeChanged.Volumes);

                return;
            }


            // === StartAlert - single opResource ========
            var messageStartAlert = JsonConvert.DeserializeObject<StartAlert>(jsonMessage,
                new MessageBaseConverter());

            if (messageStartAlert != null &&
                messageStartAlert.TypeId == MessageType.StartAlert)
            {
                // The cast keeps an undefined Reason number as a plain enum value and does not
                // reject it.
                if (OnStartAlert != null)
                    await OnStartAlert(messageStartAlert.OpResourceId, messageStartAlert.AlertId, (StartAlertReasonType)messageStartAlert.Reason);

                return;
            }


            // === StopAlert - single opResource ========
            var messageStopAlert = JsonConvert.DeserializeObject<StopAlert>(jsonMessage,
                new MessageBaseConverter());

            if (messageStopAlert != null &&
                messageStopAlert.TypeId == MessageType.StopAlert)
            {
                // As with StartAlert, the numeric Reason is cast to StopAlertReasonType without a
                // range check.
                if (OnStopAlert != null)
                    await OnStopAlert(messageStopAlert.OpResourceId, messageStopAlert.AlertId, (StopAlertReasonType)messageStopAlert.Reason);

                return;
            }

            // === UpdateConfig ========
            var messageUpdateConfig = JsonConvert.DeserializeObject<UpdateConfig>(jsonMessage,
                new MessageBaseConverter());

            if (messageUpdateConfig != null && messageUpdateConfig.TypeId == MessageType.UpdateConfig)
            {
                // After the handler finishes, the stored groups are joined again, which also sets
                // the front panel to connected and raises OnConnected.
                if (OnUpdateConfigReceived != null)
                    await OnUpdateConfigReceived();

                await JoinGroups(_signalRGroupNames);
                return;
            }
            // Restart
            var messageRestart = JsonConvert.DeserializeObject<Restart>(jsonMessage, new MessageBaseConverter());

            if (messageRestart != null && messageRestart.TypeId == MessageType.Restart)
            {
                // A device restart wins when both flags are set. If RestartDevice is true but
                // nothing subscribes to it, the else branch still runs the app restart when
                // RestartApp is true.
                if (messageRestart.RestartDevice && OnRestartDeviceReceived != null)
                {
                    await OnRestartDeviceReceived();
                }
                else if (messageRestart.RestartApp && OnRestartAppReceived != null)
                {
                    await OnRestartAppReceived();
                }
                return;
            }


            // === App update available ========
            var messageUpdateApp = JsonConvert.DeserializeObject<UpdateApp>(jsonMessage,
                new MessageBaseConverter());

            if (messageUpdateApp != null && messageUpdateApp.TypeId == MessageType.UpdateApp)
            {
                if (OnUpdateAppReceived != null)
                    await OnUpdateAppReceived();

                return;
            }

            // === OS update available ========
            var messageUpdateOs = JsonConvert.DeserializeObject<UpdateOs>(jsonMessage,
                new MessageBaseConverter());

            if (messageUpdateOs != null && messageUpdateOs.TypeId == MessageType.UpdateOs)
            {
                if (OnUpdateOsReceived != null)
                    await OnUpdateOsReceived();

                return;
            }

            // === Upload Logs ========
            var messageUploadLogs = JsonConvert.DeserializeObject<UploadLogs>(jsonMessage,
                new MessageBaseConverter());

            if (messageUploadLogs != null && messageUploadLogs.TypeId == MessageType.UploadLogs)
            {
                if (OnUploadLogsReceived != null)
                    await OnUploadLogsReceived();

                return;
            }

            // === Start Email Alert ========
            var messageStartEmailAlert = JsonConvert.DeserializeObject<StartEmailAlert>(jsonMessage,
                new MessageBaseConverter());

            if (messageStartEmailAlert != null && messageStartEmailAlert.TypeId == MessageType.StartEmailAlert)
            {
                if (OnStartEmailAlertReceived != null)
                    await OnStartEmailAlertReceived();

                return;
            }

            // === Stop Email Alert ========
            var messageStopEmailAlert = JsonConvert.DeserializeObject<StopEmailAlert>(jsonMessage,
                new MessageBaseConverter());

            if (messageStopEmailAlert != null && messageStopEmailAlert.TypeId == MessageType.StopEmailAlert)
            {
                if (OnStopEmailAlertReceived != null)
                    await OnStopEmailAlertReceived();

                return;
            }

            // === Start Remote Alert ========
            var messageStartRemoteAlert = JsonConvert.DeserializeObject<StartRemoteAlert>(jsonMessage,
                new MessageBaseConverter());

            if (messageStartRemoteAlert != null && messageStartRemoteAlert.TypeId == MessageType.StartRemoteAlert)
            {
                // AutoMapper converts the wire message into a RemoteAlert before the event is
                // raised, so subscribers never see the message type.
                if (OnStartRemoteAlertReceived != null)
                    await OnStartRemoteAlertReceived(_mapper.Map<RemoteAlert>(messageStartRemoteAlert));

                return;
            }

            // === Stop Remote Alert ========
            var messageStopRemoteAlert = JsonConvert.DeserializeObject<StopRemoteAlert>(jsonMessage,
                new MessageBaseConverter());

            if (messageStopRemoteAlert != null && messageStopRemoteAlert.TypeId == MessageType.StopRemoteAlert)
            {
                if (OnStopRemoteAlertReceived != null)
                    await OnStopRemoteAlertReceived(_mapper.Map<RemoteAlert>(messageStopRemoteAlert));

                return;
            }

            // === Change RelayState ========
            var messageChangeRelayState = JsonConvert.DeserializeObject<ChangeRelayState>(jsonMessage,
                new MessageBaseConverter());

            if (messageChangeRelayState != null && messageChangeRelayState.TypeId == MessageType.ChangeRelayState)
            {
                if (OnChangeRelayStateReceived != null)
                    await OnChangeRelayStateReceived(messageChangeRelayState.OpId, messageChangeRelayState.IsRelay1Closed, messageChangeRelayState.IsRelay2Closed);

                return;
            }

            var messageLinkedOpDisconnected = JsonConvert.DeserializeObject<LinkedOpDisconnect>(jsonMessage,
                new MessageBaseConverter());

            // This is the last type tried, so no return is needed after it.
            if (messageLinkedOpDisconnected != null && messageLinkedOpDisconnected.TypeId == MessageType.LinkedOpDisconnected)
            {
                if (OnLinkedOpDisconnectedReceived != null)
                    await OnLinkedOpDisconnectedReceived(messageLinkedOpDisconnected.OpId, messageLinkedOpDisconnected.BrivazoId);
            }
        }
        catch (Exception e)
        {
            // Logs the raw text first so that the failing payload is kept next to the exception
            // message.
            AddToLog(LogLevel.Error, $"Error received message: {jsonMessage}");
            AddToLog(LogLevel.Error, $"Error deserializing received message: {e.Message}");
        }
    }

    /// <summary>
    /// Returns false when Initialize never built a connection or when disposal throws. The group
    /// list is cleared first, so nothing joins again afterwards. A disposed HubConnection cannot be
    /// restarted, so reconnecting needs Initialize again.
    /// </summary>
    public async Task<bool> Disconnect()
    {
        try
        {
            if (_connection == null)
                return false;

            _signalRGroupNames.Clear();
            await _connection.DisposeAsync();

            return true;
        }
        catch (Exception e)
        {
            AddToLog(LogLevel.Error, $"Error disconnect to SignalR hub: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// The callback is registered before StartAsync so that messages arriving right after the start
    /// are handled. Each call adds one more registration. A failed start is logged and returns
    /// false. Automatic reconnect does not cover a first start, so nothing retries it here.
    /// </summary>
    public async Task<bool> Connect()
    {
        try
        {
            if (_connection == null)
                return false;

            _connection.On<string>("ReceiveMessage", async (message) => { await ReceiveMessage(message); });
            await _connection.StartAsync();

            return true;
        }
        catch (Exception e)
        {
            AddToLog(LogLevel.Error, $"Error connecting to SignalR hub: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// Stores the list before invoking, so even a failed join leaves it to be used on the next
    /// reconnect. On success it sets the front panel to connected and raises OnConnected. With no
    /// connection built, the null dereference is caught and false is returned.
    /// </summary>
    public async Task<bool> JoinGroups(List<string> groupNames)
    {
        try
        {
            _signalRGroupNames = groupNames;

            var request = new JoinGroupRequest() { GroupNames = groupNames };

            await _connection.InvokeAsync("JoinGroups", request);

            await _frontPanelService.SignalRConnected(true);

            if (OnConnected != null)
                await OnConnected();

            return true;
        }
        catch (Exception e)
        {
            AddToLog(LogLevel.Error, $"Error joining group: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// The stored group list is left unchanged, so groups left here are joined again on the next
    /// reconnect or UpdateConfig.
    /// </summary>
    public async Task<bool> LeaveGroups(List<string> groupNames)
    {
        try
        {
            var request = new LeaveGroupRequest() { GroupNames = groupNames };

            await _connection.InvokeAsync("LeaveGroups", request);

            return true;
        }
        catch (Exception e)
        {
            AddToLog(LogLevel.Error, $"Error leaving group: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// Checks the state before invoking, so a missing or non-connected link returns false with the
    /// current state logged instead of throwing. The hub's "SendMessage" method receives the JSON
    /// as a string.
    /// </summary>
    public async Task<bool> SendMessage(string jsonMessage)
    {
        if (_connection == null || _connection.State != HubConnectionState.Connected)
        {
            AddToLog(LogLevel.Error, $"Failed to send SignalR Message: {jsonMessage}, connection status: {_connection?.State}");
            return false;
        }
        
        try
        {
            AddToLog(LogLevel.Info, "Sending SignalR Message: " + jsonMessage);
            await _connection.InvokeAsync("SendMessage", jsonMessage);
            return true;
        }
        catch (Exception ex)
        {
            AddToLog(LogLevel.Error, "Error sending SignalR message: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Each message gets a fresh Guid and CorrelationId. It is sent from the Brivazo's client id to
    /// the op's id, so BrivazoId 7 and OpId 3 give From "client.id.7" and To ["client.id.3"]. Its
    /// single volume entry is marked MasterActive.
    /// </summary>
    public async Task<bool> SendMasterSelectedVolumeChangedMessage(MasterVolumeChange change)
    {
        var masterSelectedVolumeChanged = new BrivazoVolumeChanged()
        {
            Guid = Guid.NewGuid().ToString(),
            CorrelationId = Guid.NewGuid().ToString(),
            From = $"client.id.{change.BrivazoId}",
            To = new List<string>() { $"client.id.{change.OpId}" },
            Version = 1,
            SendTime = DateTime.UtcNow
        };

        masterSelectedVolumeChanged.Volumes.Add(new VolumeInfo()
        {
            TypeId = VolumeType.MasterActive,
            BrivazoId = change.BrivazoId,
            Level = change.Volume,
            IsMuted = change.IsMuted,
            Reason = change.Reason
        });

        return await SendMessage(Serialize(masterSelectedVolumeChanged));
    }

    /// <summary>
    /// Same envelope and addressing as the selected variant, but the volume entry is marked
    /// MasterInactive.
    /// </summary>
    public async Task<bool> SendMasterUnselectedVolumeChangedMessage(MasterVolumeChange change)
    {
        var masterUnselectedVolumeChanged = new BrivazoVolumeChanged()
        {
            Guid = Guid.NewGuid().ToString(),
            CorrelationId = Guid.NewGuid().ToString(),
            From = $"client.id.{change.BrivazoId}",
            To = new List<string>() { $"client.id.{change.OpId}" },
            Version = 1,
            SendTime = DateTime.UtcNow
        };

        masterUnselectedVolumeChanged.Volumes.Add(new VolumeInfo()
        {
            TypeId = VolumeType.MasterInactive,
            BrivazoId = change.BrivazoId,
            Level = change.Volume,
            IsMuted = change.IsMuted,
            Reason = change.Reason
        });

        return await SendMessage(Serialize(masterUnselectedVolumeChanged));
    }

    /// <summary>
    /// The PTT type is sent as its integer value, with the same Brivazo-to-op addressing as the
    /// volume messages.
    /// </summary>
    public async Task<bool> SendPttStateChangedMessage(PttStateChange change)
    {
        var pttStateChanged = new BrivazoPttStateChanged()

        {
            Guid = Guid.NewGuid().ToString(),
            CorrelationId = Guid.NewGuid().ToString(),
            From = $"client.id.{change.BrivazoId}",
            To = new List<string>() { $"client.id.{change.OpId}" },
            Version = 1,
            SendTime = DateTime.UtcNow,

            BrivazoId = change.BrivazoId,
            PttTypeId = (int)change.Type,
            IsPressed = change.IsPressed
        };

        return await SendMessage(Serialize(pttStateChanged));
    }
    
    /// <summary>
    /// The cradle switch type is sent as its integer value together with the off-hook flag.
    /// </summary>
    public async Task<bool> SendCswStateChangedMessage(CradleSwitchStateChange change)
    {
        var cswStateChanged = new BrivazoCswStateChanged()

        {
            Guid = Guid.NewGuid().ToString(),
            CorrelationId = Guid.NewGuid().ToString(),
            From = $"client.id.{change.BrivazoId}",
            To = new List<string>() { $"client.id.{change.OpId}" },
            Version = 1,
            SendTime = DateTime.UtcNow,

            BrivazoId = change.BrivazoId,
            CswTypeId = (int)change.Type,
            IsOffHook = change.IsOffHook
        };

        return await SendMessage(Serialize(cswStateChanged));
    }

    /// <summary>
    /// Addressed to the "client.type.op" group instead of a single client id. It carries both
    /// channels' alert lists and both relay states.
    /// </summary>
    public async Task<bool> SendOpraStateChangedMessage(RemoteAlertState change)
    {
        var opraStateChanged = new OpraStateChanged()
        {
            Guid = Guid.NewGuid().ToString(),
            CorrelationId = Guid.NewGuid().ToString(),
            From = $"client.id.{change.OpraId}",
            To = new List<string>() { $"client.type.op" },
            Version = 1,
            SendTime = DateTime.UtcNow,
            Channel1Alerts = change.Channel1Alerts,
            Channel2Alerts = change.Channel2Alerts,
            IsRelay1Closed = change.IsRelay1Closed,
            IsRelay2Closed = change.IsRelay2Closed
        };

        return await SendMessage(Serialize(opraStateChanged));
    }

    /// <summary>
    /// Carries only the envelope, sent from the given client id to "client.type.artemis-config".
    /// </summary>
    public async Task<bool> SendConfigUpdatedMessage(ConfigUpdate update)
    {
        var configUpdated = new BrivazoConfigUpdated()
        {
            Guid = Guid.NewGuid().ToString(),
            CorrelationId = Guid.NewGuid().ToString(),
            From = $"client.id.{update.ClientId}",
            To = new List<string>() { $"client.type.artemis-config" },
            Version = 1,
            SendTime = DateTime.UtcNow
        };

        return await SendMessage(Serialize(configUpdated));
    }

    /// <summary>
    /// An envelope-only notice to "client.type.artemis-config" that the client is about to restart.
    /// </summary>
    public async Task<bool> SendRestartingMessage(int clientId)
    {
        var restarting = new Restarting()
        {
            Guid = Guid.NewGuid().ToString(),
            CorrelationId = Guid.NewGuid().ToString(),
            From = $"client.id.{clientId}",
            To = new List<string>() { $"client.type.artemis-config" },
            Version = 1,
            SendTime = DateTime.UtcNow
        };

        return await SendMessage(Serialize(restarting));
    }

    /// <summary>
    /// Same envelope-only notice as SendRestartingMessage, marking the restart as done.
    /// </summary>
    public async Task<bool> SendRestartedMessage(int clientId)
    {
        var restarted = new Restarted()
        {
            Guid = Guid.NewGuid().ToString(),
            CorrelationId = Guid.NewGuid().ToString(),
            From = $"client.id.{clientId}",
            To = new List<string>() { $"client.type.artemis-config" },
            Version = 1,
            SendTime = DateTime.UtcNow
        };

        return await SendMessage(Serialize(restarted));
    }

    /// <summary>
    /// Because the parameter is typed object, System.Text.Json writes the runtime type's
    /// properties. Camel case turns CorrelationId into "correlationId". A new options object is
    /// built on every call.
    /// </summary>
    private static string Serialize(object @object)
    {
        return System.Text.Json.JsonSerializer.Serialize(@object,
            new System.Text.Json.JsonSerializerOptions
            {
                PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase
            });
    }
    /// <summary>
    /// Passes this service as the log source for every entry written here.
    /// </summary>
    private void AddToLog(LogLevel level, string message)
    {
        _loggingService.AddToLog(this, level, message);
    }
}
