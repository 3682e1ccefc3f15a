/*
 * Drives a device's front panel, meaning its status LEDs and a small text LCD, in response to
 * lifecycle calls such as service initialization, SignalR connection changes, restarts, updates
 * and shutdown. Each public call writes to the hardware through the Brivazo adapter. The board
 * info, read once in the constructor, decides whether the Opra or the Brivazo LED set is used. The
 * LCD has to be initialized by InitializeDisplay, reached through BrivazoServiceInitialized or
 * AppCannotStart, before the restart, update, shutdown and ATE screens are drawn; those calls
 * check _lcdInfo.IsInitialized and skip the screen otherwise. Each backlight-on through
 * SetLcdBackLightOn restarts a sleep timer that switches the backlight off after the configured
 * timeout, and LCD button presses wake it again.
 */
using Microsoft.Extensions.Configuration;
using NLog;
using DalveFen.Core.Services.AlarmService;
using DalveFen.Core.Services.BrivazoService;
using DalveFen.Core.Services.BrivazoService.MasterLed;
using DalveFen.Infrastructure.System;
using DalveFen.Infrastructure.System.Dtos;
using DalveFen.Infrastructure.Vocal;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Logger.Core.Services;
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DalveFen.Core.Services.FrontPanelService
{
    public class FrontPanelService: IFrontPanelService
    {
        private readonly IBrivazoAdapter _brivazoAdapter;
        private readonly ILoggingService _loggingService;
        private readonly IAlarmService _alarmService;
        private readonly ISystemAdapter _systemAdapter;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// The default of 30000 ms (30 seconds) is kept unless the constructor finds a parsable
        /// integer under System:LCD:LcdScreenTimeoutInMilliseconds.
        /// </summary>
        private readonly int _lcdScreenTimeoutInMilliseconds = 30000;
        /// <summary>
        /// Holds the last status passed to SignalRConnected. BrivazoServiceInitialized reads it to
        /// light the front LED green or red, and SignalRConnected compares against it so the LCD is
        /// cleared only when the status actually changes.
        /// </summary>
        private bool _isSignalRConnected;
        private bool _isBrivazoServiceInitialized;
        /// <summary>
        /// Holds the LCD geometry and its init flag. InitializeDisplay replaces it with a fresh
        /// instance. Its row and column counts size every LcdText built here, and IsInitialized
        /// gates the status screens.
        /// </summary>
        private LcdInfo _lcdInfo;
        /// <summary>
        /// A new timer is created on every start. The elapsed handler compares its source against
        /// this field, so events from earlier, replaced timers are ignored.
        /// </summary>
        private System.Timers.Timer _lcdSleepTimer;
        /// <summary>
        /// Read once at construction. IsOpra selects the front LED set and whether the aux LED or
        /// the selected/unselected speaker LEDs are driven.
        /// </summary>
        private readonly BoardInfo _boardInfo;

        /// <summary>
        /// These UI notification hooks are invoked with null-conditional calls, so leaving them
        /// unset is allowed. The LED "off" notifications fire unconditionally, while the "on"
        /// notifications fire only after the adapter reports success. The speaker LED helpers raise
        /// none of them.
        /// </summary>
        public Action<MasterLed.LedColor, bool> OnBrivazoLedChanged { get; set; }
        public Action<MasterLed.LedColor, bool> OnOpraLedChanged { get; set; }
        public Action<bool> OnBrivazoLcdBackLightChanged { get; set; }
        public Action<LcdButtonType, bool> OnBrivazoLcdButtonChanged { get; set; }

        public FrontPanelService(IConfiguration configuration, IBrivazoAdapter brivazoAdapter, ILoggingService loggingService, IAlarmService alarmService, ISystemAdapter systemAdapter)
        {
            _brivazoAdapter = brivazoAdapter;
            _loggingService = loggingService;
            _alarmService = alarmService;
            _systemAdapter = systemAdapter;
            _configuration = configuration;

            // The adapter raises these button events. Each handler wakes the backlight on a press
            // and forwards both presses and releases to OnBrivazoLcdButtonChanged.
            _brivazoAdapter.OnLcdCenterButtonChanged += BrivazoLcdCenterButtonChanged;
            _brivazoAdapter.OnLcdDownButtonChanged += BrivazoLcdDownButtonChanged;
            _brivazoAdapter.OnLcdUpButtonChanged += BrivazoLcdUpButtonChanged;
            // Starting with an uninitialized LcdInfo makes every IsInitialized-gated call skip
            // drawing until InitializeDisplay succeeds.
            _lcdInfo = new LcdInfo();

            // If the key is missing or not an integer, TryParse fails and the 30000 ms default
            // stays. For example, a value of "15000" makes the backlight sleep 15 seconds after
            // the last wake.
            if (int.TryParse(_configuration["System:LCD:LcdScreenTimeoutInMilliseconds"], out int intervalInMilliseconds))
                _lcdScreenTimeoutInMilliseconds = intervalInMilliseconds;

            _boardInfo = _systemAdapter.GetBoardInfo();
        }

        /// <summary>
        /// Returns true only when status is true, the display initializes (or already was), and the
        /// front LED write succeeds. A false status always returns false.
        /// </summary>
        public async Task<bool> BrivazoServiceInitialized(bool status)
        {
            _isBrivazoServiceInitialized = status;

            if (_isBrivazoServiceInitialized)
            {
                if (!await InitializeDisplay())
                {
                    AddToLog(LogLevel.Error, $"Failed to initialize LCD");
                    return false;
                }

                // The LED color reflects the SignalR state recorded so far: green if connected,
                // red otherwise. This lets the LED be correct even when SignalR connected before
                // the service did.
                if (!await SetFrontPanelLed(_isSignalRConnected ? MasterLed.LedColor.Green : MasterLed.LedColor.Red, true))
                {
                    AddToLog(LogLevel.Error, $"Failed to set front panel led");
                    return false;
                }

                return true;
            }

            // Clearing the flag forces the next true status to re-run InitializeDisplay instead of
            // returning early. Stopping the timer leaves the backlight in its current state.
            _lcdInfo.IsInitialized = false;
            StopLcdSleepTimer();

            return false;
        }

        public async Task<bool> SignalRConnected(bool status)
        {
            // Clearing happens only on a change. A repeated identical status just redraws the two
            // rows over the existing screen, though the backlight is then not re-woken.
            if (_isSignalRConnected != status)
            {
                await _brivazoAdapter.ClearLcd();
                await SetLcdBackLightOn();
            }

            _isSignalRConnected = status;
            AddToLog(LogLevel.Info, $"SignalR is {(status ? "connected" : "disconnected")}");

            if (!status)
            {
                // On non-Opra boards a disconnect also resets the alarm service. Opra boards leave
                // alarms untouched.
                if (!_boardInfo.IsOpra)
                    await _alarmService.Reset();
            }

            // Disconnected shows "Disconnected" plus the IP address. Connected shows the sanitized
            // host name plus the IP address. This draw is not gated on IsInitialized, so it uses
            // whatever dimensions _lcdInfo currently holds.
            await _brivazoAdapter.UpdateLcd(!status ? new LcdText(_lcdInfo.NumberOfColumns, _lcdInfo.NumberOfRows)
            {
                Rows = [$"Disconnected", _systemAdapter.GetIpAddress()]
            } :
            new LcdText(_lcdInfo.NumberOfColumns, _lcdInfo.NumberOfRows)
            {
                Rows = [GetDnsHostName(), _systemAdapter.GetIpAddress()]
            });

            // The result of the front LED write becomes the method's result. LCD write outcomes do
            // not affect it.
            return await SetFrontPanelLed(status ? MasterLed.LedColor.Green : MasterLed.LedColor.Red, true);
        }

        public async Task<bool> SystemRestarting()
        {
            // LEDs are set red before the LCD is touched. The individual LED results are ignored,
            // and the method returns true regardless.
            await SetFrontPanelLed(MasterLed.LedColor.Red, true);
            if(_boardInfo.IsOpra)
            {
                await SetAuxSpeakerLed(MasterLed.LedColor.Red, true);
            }
            else
            {
                await SetSelectedSpeakerLed(MasterLed.LedColor.Red, true);
                await SetUnselectedSpeakerLed(MasterLed.LedColor.Red, true);
            }
            
            // The null-conditional comparison treats a null _lcdInfo the same as an uninitialized
            // one, so the screen is skipped.
            if (_lcdInfo?.IsInitialized == true)
            {
                await _brivazoAdapter.ClearLcd();
                await SetLcdBackLightOn();
                await _brivazoAdapter.UpdateLcd(new LcdText(_lcdInfo.NumberOfColumns, _lcdInfo.NumberOfRows)
                {
                    Rows = ["Restarting", "System OS..."]
                });
            }

            return true;
        }

        public async Task<bool> SystemOsUpdating()
        {
            // Unlike SystemRestarting, this draws the LCD message first and sets the LEDs red
            // afterwards. Results are again ignored.
            if (_lcdInfo?.IsInitialized == true)
            {
                await _brivazoAdapter.ClearLcd();
                await SetLcdBackLightOn();
                await _brivazoAdapter.UpdateLcd(new LcdText(_lcdInfo.NumberOfColumns, _lcdInfo.NumberOfRows)
                {
                    Rows = ["Updating", "System OS..."]
                });
            }

            await SetFrontPanelLed(MasterLed.LedColor.Red, true);
            if(_boardInfo.IsOpra)
            {
                await SetAuxSpeakerLed(MasterLed.LedColor.Red, true);
            }
            else
            {
                await SetSelectedSpeakerLed(MasterLed.LedColor.Red, true);
                await SetUnselectedSpeakerLed(MasterLed.LedColor.Red, true);
            }

            return true;
        }

        public async Task<bool> AppUpdating()
        {
            if (_lcdInfo?.IsInitialized == true)
            {
                await _brivazoAdapter.ClearLcd();
                await SetLcdBackLightOn();
                await _brivazoAdapter.UpdateLcd(new LcdText(_lcdInfo.NumberOfColumns, _lcdInfo.NumberOfRows)
                {
                    Rows = ["Updating", "App..."]
                });
            }

            await SetFrontPanelLed(MasterLed.LedColor.Red, true);

            if(_boardInfo.IsOpra)
            {
                await SetAuxSpeakerLed(MasterLed.LedColor.Red, true);
            }
            else
            {
                await SetSelectedSpeakerLed(MasterLed.LedColor.Red, true);
                await SetUnselectedSpeakerLed(MasterLed.LedColor.Red, true);
            }

            return true;
        }

        /// <summary>
        /// The backlight is switched off directly through the adapter rather than through the timer
        /// path. No sleep timer is started and OnBrivazoLcdBackLightChanged is not raised.
        /// </summary>
        public async Task<bool> SystemShutdown()
        {
            if (_lcdInfo?.IsInitialized == true)
            {
                await _brivazoAdapter.ClearLcd();
                await _brivazoAdapter.SetLcdBackLight(false);
            }
            return true;
        }

        public async Task<bool> AppRestarting(bool isConfigUpdate = false)
        {
            await SetFrontPanelLed(MasterLed.LedColor.Red, true);
            if(_boardInfo.IsOpra)
            {
                await SetAuxSpeakerLed(MasterLed.LedColor.Red, true);
            }
            else
            {
                await SetSelectedSpeakerLed(MasterLed.LedColor.Red, true);
                await SetUnselectedSpeakerLed(MasterLed.LedColor.Red, true);
            }

            if (_lcdInfo?.IsInitialized == true)
            {
                await _brivazoAdapter.ClearLcd();
                await SetLcdBackLightOn();

                // The second row is "Updating Config..." when isConfigUpdate is true, otherwise
                // "App...". With the default argument, the screen reads "Restarting" / "App...".
                await _brivazoAdapter.UpdateLcd(new LcdText(_lcdInfo.NumberOfColumns, _lcdInfo.NumberOfRows)
                {
                    Rows = ["Restarting", isConfigUpdate ? "Updating Config..." : "App..."]
                });
            }

            return true;
        }

        public async Task<bool> AppCannotStart()
        {

            try
            {
                // The adapter is told about the server connection failure before the display is
                // initialized. An exception from either call lands in the catch and yields false.
                await _brivazoAdapter.ServerConnectionFailure();
                if (!await InitializeDisplay())
                {
                    AddToLog(LogLevel.Error, $"Failed to initialize LCD");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is appended, not the exception type or message.
                AddToLog(LogLevel.Error, "Failed to set app cannot start mode:" + ex.StackTrace);
                return false;
            }

            return true;
        }

        public async Task<bool> ShowAteMode(bool show)
        {
            // Nothing is drawn, and the backlight is not woken, until the LCD is initialized. The
            // screen is overwritten without clearing first.
            if (_lcdInfo?.IsInitialized != true) return false;
            await SetLcdBackLightOn();
            // With show true the first row is "ATE MODE". With show false it reverts to the host
            // name. The second row is always the IP address.
            var result = await _brivazoAdapter.UpdateLcd(new LcdText(_lcdInfo.NumberOfColumns, _lcdInfo.NumberOfRows)
            {
                Rows = [show ? "ATE MODE" : GetDnsHostName(), _systemAdapter.GetIpAddress()]
            });

            AddToLog(LogLevel.Info, $"Update lcd ATE Mode:{show}, error {result}");
            return result == ErrorType.Success;
        }

        #region Private

        private async Task<bool> SetFrontPanelLed(MasterLed.LedColor color, bool on)
        {
            // This is the single place where board type decides between the Opra and Brivazo front
            // LED pairs.
            if (_boardInfo.IsOpra)
                return await UpdateOpraLeds(color, on);
            else
                return await UpdateBrivazoLeds(color, on);
        }

        /// <summary>
        /// Both colors are first switched off so only the requested combination stays lit. Green
        /// sets only the green LED, Red only the red one, and Orange sets both. For Orange, result
        /// is overwritten by the red write, so the returned value and log reflect that second
        /// write.
        /// </summary>
        private async Task<bool> UpdateBrivazoLeds(MasterLed.LedColor color, bool on)
        {
            await _brivazoAdapter.SetBrivazoGreenLed(false);
            await _brivazoAdapter.SetBrivazoRedLed(false);
            OnBrivazoLedChanged?.Invoke(MasterLed.LedColor.Green, false);
            OnBrivazoLedChanged?.Invoke(MasterLed.LedColor.Red, false);

            // The result starts at Success, so a color matching neither switch only turns both
            // LEDs off and returns true.
            ErrorType result = ErrorType.Success;
            switch (color)
            {
                case MasterLed.LedColor.Green:
                case MasterLed.LedColor.Orange:
                    result = await _brivazoAdapter.SetBrivazoGreenLed(on);
                    if (result == ErrorType.Success)
                        OnBrivazoLedChanged?.Invoke(MasterLed.LedColor.Green, on);
                    break;
            }
            switch (color)
            {
                case MasterLed.LedColor.Red:
                case MasterLed.LedColor.Orange:
                    result = await _brivazoAdapter.SetBrivazoRedLed(on);
                    if (result == ErrorType.Success)
                        OnBrivazoLedChanged?.Invoke(MasterLed.LedColor.Red, on);
                    break;
            }

            if (result != ErrorType.Success)
                AddToLog(LogLevel.Error, $"Failed to set front panel led: {on}, color: {color}, error {result}");
            else
                AddToLog(LogLevel.Info, $"Set front panel led: {on}, color: {color}");

            return result == ErrorType.Success;
        }

        /// <summary>
        /// Mirrors UpdateBrivazoLeds for the Opra LED pair and raises OnOpraLedChanged instead.
        /// </summary>
        private async Task<bool> UpdateOpraLeds(MasterLed.LedColor color, bool on)
        {
            await _brivazoAdapter.SetOpraGreenLed(false);
            await _brivazoAdapter.SetOpraRedLed(false);
            OnOpraLedChanged?.Invoke(MasterLed.LedColor.Green, false);
            OnOpraLedChanged?.Invoke(MasterLed.LedColor.Red, false);

            ErrorType result = ErrorType.Success;
            switch (color)
            {
                case MasterLed.LedColor.Green:
                case MasterLed.LedColor.Orange:
                    result = await _brivazoAdapter.SetOpraGreenLed(on);
                    if (result == ErrorType.Success)
                        OnOpraLedChanged?.Invoke(MasterLed.LedColor.Green, on);
                    break;
            }

            switch (color)
            {
                case MasterLed.LedColor.Red:
                case MasterLed.LedColor.Orange:
                    result = await _brivazoAdapter.SetOpraRedLed(on);
                    if (result == ErrorType.Success)
                        OnOpraLedChanged?.Invoke(MasterLed.LedColor.Red, on);
                    break;
            }

            if (result != ErrorType.Success)
                AddToLog(LogLevel.Error, $"Failed to set front panel led: {on}, color: {color}, error {result}");
            else
                AddToLog(LogLevel.Info, $"Set front panel led: {on}, color: {color}");

            return result == ErrorType.Success;
        }

        /// <summary>
        /// Uses the same off-then-on pattern as the front LEDs, turning red then green off first,
        /// but raises no notification. For Orange the returned result is the red write's.
        /// </summary>
        private async Task<bool> SetSelectedSpeakerLed(MasterLed.LedColor color, bool on)
        {
            await _brivazoAdapter.SetSelectedRedLed(false);
            await _brivazoAdapter.SetSelectedGreenLed(false);

            ErrorType result = ErrorType.Success;
            switch (color)
            {
                case MasterLed.LedColor.Green:
                case MasterLed.LedColor.Orange:
                    result = await _brivazoAdapter.SetSelectedGreenLed(on);
                    break;
            }

            switch (color)
            {
                case MasterLed.LedColor.Red:
                case MasterLed.LedColor.Orange:
                    result = await _brivazoAdapter.SetSelectedRedLed(on);
                    break;
            }

            if (result != ErrorType.Success)
                AddToLog(LogLevel.Error, $"Failed to set selected speaker led: {on}, color: {color}, error {result}");
            else
                AddToLog(LogLevel.Info, $"Set selected speaker led: {on}, color: {color}");

            return result == ErrorType.Success;
        }

        /// <summary>
        /// Same pattern as SetSelectedSpeakerLed, applied to the unselected speaker's LED pair.
        /// </summary>
        private async Task<bool> SetUnselectedSpeakerLed(MasterLed.LedColor color, bool on)
        {
            await _brivazoAdapter.SetUnselectedRedLed(false);
            await _brivazoAdapter.SetUnselectedGreenLed(false);

            ErrorType result = ErrorType.Success;
            switch (color)
            {
                case MasterLed.LedColor.Green:
                case MasterLed.LedColor.Orange:
                    result = await _brivazoAdapter.SetUnselectedGreenLed(on);
                    break;
            }

            switch (color)
            {
                case MasterLed.LedColor.Red:
                case MasterLed.LedColor.Orange:
                    result = await _brivazoAdapter.SetUnselectedRedLed(on);
                    break;
            }

            if (result != ErrorType.Success)
                AddToLog(LogLevel.Error, $"Failed to set unselected speaker led: {on}, color: {color}, error {result}");
            else
                AddToLog(LogLevel.Info, $"Set unselected speaker led: {on}, color: {color}");

            return result == ErrorType.Success;
        }

        /// <summary>
        /// Same pattern for the aux speaker LED pair. Only Opra boards call it.
        /// </summary>
        private async Task<bool> SetAuxSpeakerLed(MasterLed.LedColor color, bool on)
        {
            await _brivazoAdapter.SetAuxRedLed(false);
            await _brivazoAdapter.SetAuxGreenLed(false);

            ErrorType result = ErrorType.Success;
            switch (color)
            {
                case MasterLed.LedColor.Green:
                case MasterLed.LedColor.Orange:
                    result = await _brivazoAdapter.SetAuxGreenLed(on);
                    break;
            }

            switch (color)
            {
                case MasterLed.LedColor.Red:
                case MasterLed.LedColor.Orange:
                    result = await _brivazoAdapter.SetAuxRedLed(on);
                    break;
            }

            if (result != ErrorType.Success)
                AddToLog(LogLevel.Error, $"Failed to set aux speaker led: {on}, color: {color}, error {result}");
            else
                AddToLog(LogLevel.Info, $"Set aux speaker led: {on}, color: {color}");

            return result == ErrorType.Success;
        }

        private async Task<bool> InitializeDisplay()
        {
            try
            {
                // Returns early when already initialized, so repeated calls from
                // BrivazoServiceInitialized or AppCannotStart do not re-run hardware init.
                if (_lcdInfo?.IsInitialized == true)
                    return true;

                // The backlight is turned on, and the sleep timer started, before initialization.
                // A failure here is logged inside SetLcdBackLightOn but does not stop init.
                await SetLcdBackLightOn();

                _lcdInfo = new LcdInfo();
                // The adapter reports the panel's row and column counts through out parameters.
                // These are copied into _lcdInfo only when the call succeeds.
                ErrorType result = await _brivazoAdapter.InitializeLcd(_lcdInfo, out int rows, out int cols);
                if (result != ErrorType.Success)
                {
                    AddToLog(LogLevel.Error, $"Failed to initialize lcd, error {result}");
                    return false;
                }

                _lcdInfo.NumberOfRows = rows;
                _lcdInfo.NumberOfColumns = cols;
                // The flag is set before the greeting is drawn. If the greeting update fails, the
                // method returns false but IsInitialized stays true, and later calls skip
                // re-initialization.
                _lcdInfo.IsInitialized = true;

                result = await _brivazoAdapter.UpdateLcd(new LcdText(_lcdInfo.NumberOfColumns, _lcdInfo.NumberOfRows)
                {
                    Rows = [GetDnsHostName(), _systemAdapter.GetIpAddress()]
                });
                AddToLog(LogLevel.Info, $"Update lcd, row#:{rows} column#:{cols}, error {result}");

                if (result != ErrorType.Success)
                {
                    AddToLog(LogLevel.Error, $"Failed to update lcd, error {result}");
                    return false;
                }

                return true;
            }
            catch (Exception exception)
            {
                // Any exception, including from the adapter's init or the host-name lookup, is
                // logged with its type and message, and false is returned.
                AddToLog(LogLevel.Error, $"Failed to initialize display, exception:{exception.GetType()}, message{exception.Message}");
                return false;
            }
        }

        private async Task<bool> SetLcdBackLightOn()
        {
            // Only a successful backlight write restarts the sleep timer and notifies listeners.
            // On failure the existing timer, if any, keeps running.
            if (await _brivazoAdapter.SetLcdBackLight(true) == ErrorType.Success)
            {
                // Restarting the timer on every wake means the backlight stays on for a full
                // timeout after the most recent wake, not the first.
                StartLcdSleepTimer(_lcdScreenTimeoutInMilliseconds);
                OnBrivazoLcdBackLightChanged?.Invoke(true);
                return true;
            }

            AddToLog(LogLevel.Error, $"Failed to set back light");

            return false;
        }

        /// <summary>
        /// Synchronized on an instance method locks on this object, so start, stop and the elapsed
        /// handler never interleave.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void StartLcdSleepTimer(int intervalInMilliseconds)
        {
            // The previous timer is only stopped before a new one is created. Its already-queued
            // Elapsed callbacks are filtered out by the source check in the handler.
            StopLcdSleepTimer();

            _lcdSleepTimer = new System.Timers.Timer();
            _lcdSleepTimer.Elapsed += OnLcdSleepTimedEvent;
            _lcdSleepTimer.Interval = intervalInMilliseconds;
            // AutoReset is left at its default of true, so the handler's StopLcdSleepTimer call is
            // what keeps it from firing again.
            _lcdSleepTimer.Enabled = true;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void StopLcdSleepTimer()
        {
            _lcdSleepTimer?.Stop();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnLcdSleepTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Events from a replaced timer carry that old timer as source, so they are dropped
            // here and cannot switch off a backlight that a newer wake kept on.
            if (source != _lcdSleepTimer)
                return;
            // The returned task is not awaited, so listeners are notified and the timer stopped
            // without waiting for the hardware write.
            _brivazoAdapter.SetLcdBackLight(false);
            OnBrivazoLcdBackLightChanged?.Invoke(false);
            StopLcdSleepTimer();
            AddToLog(LogLevel.Trace, $"LCD sleep timeout expired.");
        }

        private void BrivazoLcdCenterButtonChanged(bool status)
        {
            // Only a press (status true) wakes the display. The wake runs on the thread pool
            // because this handler is synchronous and not awaited.
            if (status)
                Task.Run(SetLcdBackLightOn);

            OnBrivazoLcdButtonChanged?.Invoke(LcdButtonType.Center, status);
            AddToLog(LogLevel.Info, $"LCD center button status changed. status:{status}");
        }

        private void BrivazoLcdUpButtonChanged(bool status)
        {
            if (status)
                Task.Run(SetLcdBackLightOn);

            OnBrivazoLcdButtonChanged?.Invoke(LcdButtonType.Up, status);
            AddToLog(LogLevel.Info, $"LCD up button status changed. status:{status}");
        }

        private void BrivazoLcdDownButtonChanged(bool status)
        {
            if (status)
                Task.Run(SetLcdBackLightOn);

            OnBrivazoLcdButtonChanged?.Invoke(LcdButtonType.Down, status);
            AddToLog(LogLevel.Info, $"LCD down button status changed. status:{status}");
        }

        // Remove special characters to handle the very bugy LCD display
        private string GetDnsHostName()
        {
            string hostName = Dns.GetHostName();
            string pattern = "[^a-zA-Z0-9]";
            // Every character outside ASCII letters and digits is dropped. For example,
            // "panel-01.local" becomes "panel01local".
            hostName = Regex.Replace(hostName, pattern, "");
            return hostName;
        }

        private void AddToLog(LogLevel level, string message)
        {
            // Passes this instance as the log source so entries are attributed to the front panel
            // service.
            _loggingService.AddToLog(this, level, message);
        }

        #endregion
    }
}
