/*
 * Keeps the device linked to the remote management service and carries out the commands that
 * service sends. Connect fetches the configuration, initializes the local service, opens the
 * message channel, joins groups and reports status. The handlers subscribed in the constructor
 * restart the app or the device, reload the config, update the app or the OS, and upload logs. A
 * small JSON file at the variables path holds two values across process exits: a resetting flag,
 * set before a commanded restart and cleared on the next successful Connect, and a counter that
 * limits how many timed restarts follow a failed config fetch. Per-operation flags turn away a
 * command that arrives while the same kind of work is still running.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using NLog;
using DalveFen.Core.Extensions;
using DalveFen.Core.Services.Artemis.Dtos;
using DalveFen.Core.Services.ConfigService;
using DalveFen.Core.Services.ConfigService.Dtos;
using DalveFen.Core.Services.FrontPanelService;
using DalveFen.Core.Services.MessageService;
using DalveFen.Core.Services.BrivazoService;
using DalveFen.Infrastructure.System;
using DalveFen.Infrastructure.System.Dtos;
using DalveFen.Logger.Core.Services;
using DalveFen.Tester.Core.Services.Dtos;
using DalveFen.Tester.Core.Services.MessageHubService;
using File = System.IO.File;

namespace DalveFen.Core.Services.Artemis
{
    public class ArtemisService : IArtemisService
    {
        private readonly ILoggingService _loggingService;
        private readonly IConfigService _configService;
        private readonly IBrivazoService _brivazoService;
        private readonly IMessageService _messageService;
        private readonly IConfiguration _configuration;
        private readonly ISystemAdapter _systemAdapter;
        private readonly IFrontPanelService _frontPanelService;
        private readonly IMessageHubService _messageHubService;
        /// <summary>
        /// Each flag is set when its handler starts work and cleared on that handler's exits. The
        /// app and OS handlers each check both flags, so neither update starts while the other is
        /// flagged.
        /// </summary>
        private bool _isConfigUpdating;
        private bool _isAppUpdating;
        private bool _isOsUpdating;
        private bool _isLogsUploading;
        /// <summary>
        /// Only one of these two ids is filled, chosen by _boardInfo.IsOpra, from the config
        /// fetched in Connect or HandleUpdateConfig. It stays 0 until a config arrives, and it is
        /// the client id used in messages, group names and status.
        /// </summary>
        private int _brivazoId;
        private int _opraId;

        /// <summary>
        /// Stays false unless the setting parses as a bool. When true, a failed config fetch in
        /// Connect also recycles the network interface.
        /// </summary>
        private readonly bool _isNetworkInterfaceResetOnFailureEnabled;

        /// <summary>
        /// Created only after a failed config fetch in Connect. When it expires, it exits the
        /// process unless a web client is connected.
        /// </summary>
        private System.Timers.Timer _errorTimer;
        private const int ERROR_INTERVAL_IN_MSEC = 30000; // 30 sec
        /// <summary>
        /// _maxRestartCount stays 0 when the setting is missing or not an int. That disables the
        /// timed restart, because the counter must be below it. _restartCount holds the last value
        /// read from the variables file.
        /// </summary>
        private readonly int _maxRestartCount;
        private int _restartCount;

        /// <summary>
        /// _artemisServiceUrl is passed to UpdateDateTime. _variablesPath names the AppVariables
        /// JSON file; when it is empty, every variable read or write logs an error and reports
        /// failure.
        /// </summary>
        private readonly string _artemisServiceUrl;
        private readonly string _variablesPath;
        private readonly BoardInfo _boardInfo;

        /// <summary>
        /// The handlers are wired here, so commands are handled as soon as Connect opens the
        /// channel. The board type is read once and then decides every id choice in this class.
        /// </summary>
        public ArtemisService(IConfigService configService, IBrivazoService brivazoService, IMessageService messageService, ILoggingService loggingService, IConfiguration configuration, ISystemAdapter systemAdapter, IFrontPanelService frontPanelService, IMessageHubService messageHubService)
        {
            _loggingService = loggingService;
            _configService = configService;
            _configuration = configuration;
            _brivazoService = brivazoService;
            _frontPanelService = frontPanelService;
            _systemAdapter = systemAdapter;
            _messageHubService = messageHubService;
            _messageService = messageService;
            _messageService.OnUpdateConfigReceived += HandleUpdateConfig;
            _messageService.OnRestartAppReceived += HandleAppRestart;
            _messageService.OnRestartDeviceReceived += HandleDeviceRestart;
            _messageService.OnUpdateAppReceived += HandleUpdateApp;
            _messageService.OnUpdateOsReceived += HandleUpdateOs;
            _messageService.OnUploadLogsReceived += HandleUploadLogs;

            if(bool.TryParse(_configuration["System:EnableNetworkInterfaceResetOnFailure"], out var parsedBool)) //Read the configuration on appsetting.json.
                _isNetworkInterfaceResetOnFailureEnabled = parsedBool; 
            if(int.TryParse(_configuration["System:MaxRestartCount"], out var parsedInt)) //Read the configuration on appsetting.json.
                _maxRestartCount = parsedInt;
            
            _artemisServiceUrl = _configuration["Artemis:ServiceUrl"];
            _variablesPath = _configuration["LocalSettings:VariablesPath"];

            _boardInfo = systemAdapter.GetBoardInfo();
        }

        /// <summary>
        /// The order matters: the front panel is notified, the local service is shut down, and
        /// IsResetting=true is persisted before the restart is announced. The next Connect can then
        /// send the restarted message. Nothing after Environment.Exit runs.
        /// </summary>
        private async Task HandleAppRestart()
        {
            AddToLog(LogLevel.Info, "Restarting [App]...");
            await _frontPanelService.AppRestarting(false);
            await _brivazoService.UnInitialize();
            await SetResetVariable(true);

            if(_boardInfo.IsOpra)
                await _messageService.SendRestartingMessage(_opraId);
            else 
                await _messageService.SendRestartingMessage(_brivazoId);

            Environment.Exit(1); //App restart
        }

        /// <summary>
        /// Follows the same sequence as the app restart, but calls Reboot instead of exiting. The
        /// process keeps running after the call, and the reboot result is only logged.
        /// </summary>
        private async Task HandleDeviceRestart()
        {
            AddToLog(LogLevel.Info, "Restarting [Device]...");
            await _frontPanelService.SystemRestarting();
            await _brivazoService.UnInitialize();
            await SetResetVariable(true);
            
            if(_boardInfo.IsOpra)
                await _messageService.SendRestartingMessage(_opraId);
            else 
                await _messageService.SendRestartingMessage(_brivazoId);

            var reboot = await _systemAdapter.Reboot();
            AddToLog(LogLevel.Info, $"Reboot command executed {reboot}");
        }   

        /// <summary>
        /// Reloads the configuration without exiting: shuts down the local service, pauses, resyncs
        /// the time, fetches the config and re-initializes. A missing config or a failed init
        /// clears the flag and returns, leaving the local service uninitialized. The config-updated
        /// message and the status report are sent only when both steps succeed.
        /// </summary>
        private async Task HandleUpdateConfig()
        {
            if (_isConfigUpdating)
            {
                AddToLog(LogLevel.Error, "Config is already updating...");
                return;
            }

            _isConfigUpdating = true;
            AddToLog(LogLevel.Info, "Config is updating");
            await _frontPanelService.AppRestarting(true);
            await _brivazoService.UnInitialize();
            await Task.Delay(TimeSpan.FromSeconds(1));
            await _systemAdapter.UpdateDateTime(_artemisServiceUrl);

            AddToLog(LogLevel.Info, "Connecting to Artemis service");
            var initInfo = await _configService.GetConfig();
            if (initInfo == null)
            {
                AddToLog(LogLevel.Error, "Cannot get Brivazo configuration");
                _isConfigUpdating = false;
                return;
            }

            // The id from the new config is stored before Initialize, so the message and status
            // sent below carry it.
            if(_boardInfo.IsOpra)
                _opraId = initInfo.OpraId;
            else 
                _brivazoId = initInfo.BrivazoId;

            var result = await _brivazoService.Initialize(initInfo);
            if (!result)
            {
                AddToLog(LogLevel.Error, "Cannot initialize brivazo service");
                _isConfigUpdating = false;
                return;
            }

            // The flag is cleared before the messages go out, so another config command can start
            // while they are still being sent.
            _isConfigUpdating = false;
            if(_boardInfo.IsOpra)
                await _messageService.SendConfigUpdatedMessage(new ConfigUpdate {ClientId = _opraId});
            else 
                await _messageService.SendConfigUpdatedMessage(new ConfigUpdate {ClientId = _brivazoId});

            var status = await GetBrivazoStatus();
            var setRes = await _configService.UpdateStatus(status);
            if (!setRes) AddToLog(LogLevel.Error, "Error setting brivazo status");
        }

        /// <summary>
        /// Shuts down local work and the message channel before updating. On non-Windows hosts,
        /// every outcome except an exception ends in Environment.Exit(1): a failed package fetch, a
        /// completed update run, or an empty package path. An exception is logged, the flag is
        /// cleared, and the process keeps running.
        /// </summary>
        private async Task HandleUpdateApp()
        {
            try
            {
                AddToLog(LogLevel.Info, "Updating [App]...");
                if (_isAppUpdating || _isOsUpdating)
                {
                    AddToLog(LogLevel.Error, "App is already updating...");
                    return;
                }

                _isAppUpdating = true;
                await _frontPanelService.AppUpdating();

                await _brivazoService.UnInitialize();
                await _messageService.Disconnect();

                //Windows is disabled - no update available
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return;

                var updatePackage = await _configService.GetUpdatePackage(UpdatePackageType.App, "");
                if (updatePackage.Error != UpdatePackageError.Success)
                {
                    AddToLog(LogLevel.Error, "Cannot get BRIVAZO update package");
                    _isAppUpdating = false;
                    Environment.Exit(1); //App restart
                    return;
                }

                // A non-empty FilePath is the only sign that there is an update to apply. The path
                // and version are only logged; RunUpdateProcesses is called with no arguments.
                if (!string.IsNullOrEmpty(updatePackage?.FilePath))
                {
                    AddToLog(LogLevel.Info, "Updating the app to " + updatePackage.Version);
                    await _systemAdapter.RunUpdateProcesses();
                    
                    // The restarting message is sent before the exit. This path does not set the
                    // resetting flag.
                    if(_boardInfo.IsOpra)
                        await _messageService.SendRestartingMessage(_opraId);
                    else 
                        await _messageService.SendRestartingMessage(_brivazoId);

                    await _frontPanelService.AppRestarting(false);
                    _isAppUpdating = false;
                    Environment.Exit(1); //App restart
                }

                AddToLog(LogLevel.Error, "Failed updating app restarting app");
                _isAppUpdating = false;
                Environment.Exit(1); //App restart
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to update brivazo App:" + ex.StackTrace);
                _isAppUpdating = false;
            }
        }

        /// <summary>
        /// Works like the app update, but first reads and sanitizes the current OS version to
        /// request the matching package. A null or empty version, a failed fetch, an empty path or
        /// a failed ExecuteOsUpdate each exit the process. A successful ExecuteOsUpdate returns
        /// with the process still running and the message channel disconnected.
        /// </summary>
        private async Task HandleUpdateOs()
        {
            try
            {
                AddToLog(LogLevel.Info, "Updating [Os]...");
                if (_isOsUpdating || _isAppUpdating)
                {
                    AddToLog(LogLevel.Error, "App is already updating...");
                    return;
                }

                _isOsUpdating = true;
                await _frontPanelService.SystemOsUpdating();

                await _brivazoService.UnInitialize();
                await _messageService.Disconnect();

                //Windows is disabled - no update available
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return;

                //Get current os version
                var currentOsVersion = await _systemAdapter.GetCurrentOsVersion();
                if (currentOsVersion == null)
                {
                    _isOsUpdating = false;
                    Environment.Exit(1); //App restart
                    return;
                }

                AddToLog(LogLevel.Info, "Current version of OS: " + currentOsVersion);
                // An empty result after sanitizing counts as an unknown version and ends in a
                // restart, like a null version does.
                var sanitizedCurrentOsVersion = currentOsVersion.SanitizeOsVersion();
                if (string.IsNullOrEmpty(sanitizedCurrentOsVersion))
                {
                    _isOsUpdating = false;
                    Environment.Exit(1); //App restart
                    return;
                }

                AddToLog(LogLevel.Info, "Sanitized version of OS: " + sanitizedCurrentOsVersion);
                var updatePackage = await _configService.GetUpdatePackage(UpdatePackageType.Os, sanitizedCurrentOsVersion);
                if (updatePackage.Error != UpdatePackageError.Success)
                {
                    AddToLog(LogLevel.Error, "Cannot get OS update package");
                    _isOsUpdating = false;
                    Environment.Exit(1); //App restart
                    return;
                }

                if (!string.IsNullOrEmpty(updatePackage?.FilePath))
                {
                    AddToLog(LogLevel.Info, "Updating OS to " + updatePackage.FilePath);

                    var success = await _systemAdapter.ExecuteOsUpdate();
                    if (success)
                    {
                        _isOsUpdating = false;
                        return;
                    }
                }

                AddToLog(LogLevel.Error, "Failed updating OS restarting app");
                _isOsUpdating = false;
                Environment.Exit(1); //App restart
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to update brivazo OS:" + ex.StackTrace);
                _isOsUpdating = false;
            }
        }

        /// <summary>
        /// Compresses the logs into a fixed /tmp archive named by board type, uploads it, and
        /// deletes it only after a successful upload. A failed upload leaves the archive in place
        /// and logs nothing; the flag is still cleared.
        /// </summary>
        private async Task HandleUploadLogs()
        {
            try
            {
                AddToLog(LogLevel.Info, "Uploading logs");
                if (_isLogsUploading)
                {
                    AddToLog(LogLevel.Error, "Logs already uploading...");
                    return;
                }
                _isLogsUploading = true;

                var compressedLogFilePath = _boardInfo.IsOpra ? "/tmp/opra-logs.tar.gz" : "/tmp/brivazo-logs.tar.gz";
            
                var compressed = await _systemAdapter.CompressLogFiles(compressedLogFilePath);
                if (compressed)
                {
                    var uploaded = await _configService.UploadLogFile(compressedLogFilePath);
                    if (uploaded)
                    {
                        File.Delete(compressedLogFilePath);
                        AddToLog(LogLevel.Info, "Compress log files:" + compressedLogFilePath + " uploaded");
                    }
                }
                else
                {
                    AddToLog(LogLevel.Error, "Error to compress log files:" + compressedLogFilePath);
                }
                
                _isLogsUploading = false;
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to upload logs:" + ex.StackTrace);
                _isLogsUploading = false;
            }
        }

        /// <summary>
        /// Returns true only when the config fetch, local init, message init, connection, group
        /// joins and status report all succeed. A failed ALSA file update or a failed counter reset
        /// is logged but does not fail the connect. Only a failed config fetch can start the
        /// restart timer; the other failures just return false.
        /// </summary>
        public async Task<bool> Connect()
        {
            // Stops a timer left by an earlier failed attempt, so that timer cannot exit the
            // process while this attempt runs.
            StopErrorTimer();

            var alsaRes = await _systemAdapter.UpdateAsoundrcFile();
            if (!alsaRes) AddToLog(LogLevel.Error, "Error updating ALSA rec file");

            //Time needs to be set before connecting to SignalR or it will fail
            await _systemAdapter.UpdateDateTime(_artemisServiceUrl);

            AddToLog(LogLevel.Info, "Connecting to Artemis service");
            var initInfo = await _configService.GetConfig();
            if (initInfo == null)
            {
                AddToLog(LogLevel.Error, "Cannot get Brivazo configuration");
                await _frontPanelService.AppCannotStart();
                
                if(_isNetworkInterfaceResetOnFailureEnabled) await _systemAdapter.RecycleNetworkInterface();
                
                // The counter reads -1 when the path is unset, the file is missing, its content is
                // null or the read throws.
                _restartCount = await GetRestartCountVariable();
                AddToLog(LogLevel.Info, $"Restart count variable {_restartCount}");
                // The timer starts only if the counter is known (-1 fails the first test), is
                // below the maximum, and the incremented value was saved. With a maximum of 3,
                // stored values 0, 1 and 2 each start the timer and become 1, 2 and 3. At 3 no
                // timer starts and the method just returns false.
                if (_restartCount >= 0 && _restartCount < _maxRestartCount && await SetRestartCountVariable(_restartCount + 1))
                {
                    StartErrorTimer(ERROR_INTERVAL_IN_MSEC);
                }
                return false;
            }

            if(_boardInfo.IsOpra)
                _opraId = initInfo.OpraId;
            else 
                _brivazoId = initInfo.BrivazoId;

            var result = await _brivazoService.Initialize(initInfo);
            if (!result)
            {
                AddToLog(LogLevel.Error, "Cannot initialize brivazo service");
                return false;
            }

            var clientId = _boardInfo.IsOpra ? _opraId : _brivazoId;
            
            var isInitialized = await _messageService.Initialize(clientId);
            if (!isInitialized)
            {
                AddToLog(LogLevel.Error, "Error initializing signalR");
                return false;
            }

            var connected = await _messageService.Connect();
            if (!connected)
            {
                AddToLog(LogLevel.Error, "Error connecting to SignalR server");
                return false;
            }

            AddToLog(LogLevel.Info, "Connected to SignalR");
            
            // Joins the broadcast group, a group for the board type and a group for the device's
            // own id. For example, id 42 on a non-Opra board joins client.id.42.
            if(_boardInfo.IsOpra) 
                await _messageService.JoinGroups(new List<string>{"broadcast", "client.type.opra", $"client.id.{_opraId}"});
            else
                await _messageService.JoinGroups(new List<string>{"broadcast", "client.type.brivazo", $"client.id.{_brivazoId}"});
            
            // A true flag means the last exit came from a commanded restart. The restarted message
            // is sent and the flag is cleared, so later connects do not send it again.
            if (await IsResetting())
            {
                AddToLog(LogLevel.Info, "Restarted...");
                
                await _messageService.SendRestartedMessage(_boardInfo.IsOpra ? _opraId : _brivazoId);
                await SetResetVariable(false);
            }

            var status = await GetBrivazoStatus();
            var setRes = await _configService.UpdateStatus(status);
            if (!setRes)
            {
                AddToLog(LogLevel.Error, "Error setting brivazo status");
                return false;
            }

            // A fully successful connect sets the failure counter back to 0, so a later config
            // failure gets the whole restart budget again.
            var resetCount = await SetRestartCountVariable(0);
            if (!resetCount)
            {
                AddToLog(LogLevel.Error, "Error cannot reset count");
            }

            return true;
        }

        /// <summary>
        /// Only shuts down the local service. The message channel is left as it is, and the result
        /// is always true.
        /// </summary>
        public async Task<bool> Disconnect()
        {
            await _brivazoService.UnInitialize();
            return true;
        }

        /// <summary>
        /// Reads, changes and writes the variables file. It loads the existing JSON first so
        /// RestartCount survives, or starts from defaults when the file is missing. Any IO or JSON
        /// exception is logged and returns false.
        /// </summary>
        private async Task<bool> SetResetVariable(bool set)
        {
            try
            {
                if (string.IsNullOrEmpty(_variablesPath))
                {
                    AddToLog(LogLevel.Error, "Variables path does not exist");
                    return false;
                }

                var variables = new AppVariables();
                if (File.Exists(_variablesPath))
                {
                    //Read
                    var json = await File.ReadAllTextAsync(_variablesPath);
                    variables = JsonConvert.DeserializeObject<AppVariables>(json);
                }

                if (variables != null) variables.IsResetting = set;

                //save
                string newJson = JsonConvert.SerializeObject(variables);
                await File.WriteAllTextAsync(_variablesPath, newJson);
                AddToLog(LogLevel.Info, $"Reset variable set to {set}");
                
                return true;
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to set app variable:" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Returns false for an unset path, a missing file, null content or any read error, so an
        /// unreadable file is treated as not resetting.
        /// </summary>
        private async Task<bool> IsResetting()
        {
            try
            {
                if (string.IsNullOrEmpty(_variablesPath))
                {
                    AddToLog(LogLevel.Error, "Variables path does not exist");
                    return false;
                }

                if (File.Exists(_variablesPath))
                {
                    //Read
                    var json = await File.ReadAllTextAsync(_variablesPath);
                    var variables = JsonConvert.DeserializeObject<AppVariables>(json);
                    return variables?.IsResetting ?? false;
                }

                return false;
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to set app variable:" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Uses the same read, change and write as SetResetVariable but changes only RestartCount,
        /// so IsResetting keeps its stored value.
        /// </summary>
        private async Task<bool> SetRestartCountVariable(int count)
        {
            try
            {
                if (string.IsNullOrEmpty(_variablesPath))
                {
                    AddToLog(LogLevel.Error, "Variables path does not exist");
                    return false;
                }

                var variables = new AppVariables();
                if (File.Exists(_variablesPath))
                {
                    //Read
                    var json = await File.ReadAllTextAsync(_variablesPath);
                    variables = JsonConvert.DeserializeObject<AppVariables>(json);
                }

                if (variables != null) variables.RestartCount = count;

                //save
                string newJson = JsonConvert.SerializeObject(variables);
                await File.WriteAllTextAsync(_variablesPath, newJson);
                AddToLog(LogLevel.Info, $"Restart count variable set to {count}");
                
                return true;
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to set app variable:" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Returns -1 for an unset path, a missing file, null content or an exception. Connect
        /// treats -1 as a reason not to start the restart timer.
        /// </summary>
        private async Task<int> GetRestartCountVariable()
        {
            try
            {
                if (string.IsNullOrEmpty(_variablesPath))
                {
                    AddToLog(LogLevel.Error, "Variables path does not exist");
                    return -1;
                }

                if (File.Exists(_variablesPath))
                {
                    //Read
                    var json = await File.ReadAllTextAsync(_variablesPath);
                    var variables = JsonConvert.DeserializeObject<AppVariables>(json);
                    return variables?.RestartCount ?? -1;
                }

                return -1;
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to get app variable:" + ex.StackTrace);
                return -1;
            }
        }

        /// <summary>
        /// Builds the status from the local service's app and SDK versions, the adapter's OS image
        /// version and IP, and the runtime's OS description. The client id follows the board type
        /// and is 0 if no config has loaded yet.
        /// </summary>
        private async Task<BrivazoStatus> GetBrivazoStatus()
        {
            var appVersion = await _brivazoService.GetAppVersion();
            var osVersion = await _systemAdapter.GetOsVersion();
            var osNameAndVersion = RuntimeInformation.OSDescription;

            return new BrivazoStatus
            {
                ClientId = _boardInfo.IsOpra? _opraId : _brivazoId,
                ClientVersion = appVersion.App,
                ClientIp = _systemAdapter.GetIpAddress(),
                ClientOs = osNameAndVersion,
                OsImageVersion = osVersion,
                VocalSdkVersion = appVersion.Sdk
            };
        }

        /// <summary>
        /// System.Timers.Timer keeps AutoReset at its default of true, so OnErrorTimedEvent runs
        /// every interval (every 30 s from Connect) until an expiry finds no web client and exits.
        /// </summary>
        private void StartErrorTimer(int intervalInMilliseconds)
        {
            _errorTimer = new System.Timers.Timer();
            _errorTimer.Elapsed += OnErrorTimedEvent;
            _errorTimer.Interval = intervalInMilliseconds;
            _errorTimer.Enabled = true;
        }  
        /// <summary>
        /// Stops the timer but keeps the object. Does nothing if no timer was ever created.
        /// </summary>
        private void StopErrorTimer()
        {
            _errorTimer?.Stop();
        }

        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread, so Wait blocks until the front
        /// panel call finishes before the process exits. A connected web client delays the exit
        /// until the next tick.
        /// </summary>
        private void OnErrorTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            var isConnected = _messageHubService.IsAnyWebClientConnected();
            AddToLog(LogLevel.Info, $"Error timeout expired. Active session {isConnected}");
            if (!isConnected)
            {
                _frontPanelService.AppRestarting(false).Wait();
                Environment.Exit(1); 
            }

            AddToLog(LogLevel.Info, $"Error timeout expired. Web Client is connected");
        }

        private void AddToLog(LogLevel level, string message)
        {
            _loggingService.AddToLog(this, level, message);
        }
    }
}
