/*
 * Builds the fixed audio routing tables for two kinds of device, converts a microphone bias
 * voltage setting to an integer, and runs a repeating timer and a logging helper. Each routing
 * method builds and returns a new array on every call, pairing one input with its list of outputs.
 * The timer methods share the _debugTimer field: starting always stops the current timer first and
 * then installs a new one. Logging goes through the injected logging service with this instance as
 * the source.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using DalveFen.Core.Services.BrivazoService.Dtos;
using DalveFen.Core.Services.MessageService.Dtos;
using DalveFen.Infrastructure.Audio.Dtos;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Logger.Core.Services;
using DalveFen.Tester.Core.Services.Dtos;
using Microsoft.Extensions.Configuration;
using NLog;
using DalveFen.Infrastructure.Vocal;
using Timer = System.Timers.Timer;

namespace DalveFen.Core.Services.BrivazoService
{
    public partial class BrivazoService : IBrivazoService
    {
        /// <summary>
        /// Nine routes, one per input. Several inputs share an output: Line1 and Line2 both feed
        /// Hs1_2, Hs1 and Hs2 both feed Tx1, and Line5 and Mic1 both feed Rx2. Line4 and Line6 each
        /// fan out to all three line-pair outputs. Because a new array is built on each call, a
        /// caller that edits it does not change what later calls return.
        /// </summary>
        private AudioRouteBrivazo[] CreateBrivazoAudioRoutes()
        {
            return new[]
            {
                new AudioRouteBrivazo
                {
                    Input = InputRouteBrivazo.Line1,
                    Outputs = new List<OutputRouteBrivazo>
                    {
                        OutputRouteBrivazo.Hs1_2,
                    }
                },
                new AudioRouteBrivazo
                {
                    Input = InputRouteBrivazo.Line2,
                    Outputs = new List<OutputRouteBrivazo>
                    {
                        OutputRouteBrivazo.Hs1_2,
                    }
                },
                new AudioRouteBrivazo
                {
                    Input = InputRouteBrivazo.Line3,
                    Outputs = new List<OutputRouteBrivazo>
                    {
                        OutputRouteBrivazo.Rx1,
                    }
                },
                new AudioRouteBrivazo
                {
                    Input = InputRouteBrivazo.Line4,
                    Outputs = new List<OutputRouteBrivazo>
                    {
                        OutputRouteBrivazo.Line1_2,
                        OutputRouteBrivazo.Line3_4,
                        OutputRouteBrivazo.Line5_6,
                    }
                },
                new AudioRouteBrivazo
                {
                    Input = InputRouteBrivazo.Line5,
                    Outputs = new List<OutputRouteBrivazo>
                    {
                        OutputRouteBrivazo.Rx2,
                    }
                },
                new AudioRouteBrivazo
                {
                    Input = InputRouteBrivazo.Line6,
                    Outputs = new List<OutputRouteBrivazo>
                    {
                        OutputRouteBrivazo.Line1_2,
                        OutputRouteBrivazo.Line3_4,
                        OutputRouteBrivazo.Line5_6,
                    }
                },
                new AudioRouteBrivazo
                {
                    Input = InputRouteBrivazo.Mic1,
                    Outputs = new List<OutputRouteBrivazo>
                    {
                        OutputRouteBrivazo.Rx2,
                    }
                },
                new AudioRouteBrivazo
                {
                    Input = InputRouteBrivazo.Hs1,
                    Outputs = new List<OutputRouteBrivazo>
                    {
                        OutputRouteBrivazo.Tx1,
                    }
                },
                new AudioRouteBrivazo
                {
                    Input = InputRouteBrivazo.Hs2,
                    Outputs = new List<OutputRouteBrivazo>
                    {
                        OutputRouteBrivazo.Tx1,
                    }
                }
            };
        }
        
        /// <summary>
        /// Four routes, not sorted by input. Line4 and Line5 each reach a transmit output plus two
        /// line outputs. Line1 and Line2 route crosswise: Line1 goes to Line2 and Line4, and Line2
        /// goes to Line1 and Line3.
        /// </summary>
        private AudioRouteOpra[] CreateOpraAudioRoutes()
        {
            return new[]
            {
                new AudioRouteOpra
                {
                    Input = InputRouteOpra.Line4,
                    Outputs = new List<OutputRouteOpra>
                    {
                        OutputRouteOpra.Tx1,
                        OutputRouteOpra.Line2,
                        OutputRouteOpra.Line4,
                    }
                },
                new AudioRouteOpra
                {
                    Input = InputRouteOpra.Line5,
                    Outputs = new List<OutputRouteOpra>
                    {
                        OutputRouteOpra.Tx2,
                        OutputRouteOpra.Line1,
                        OutputRouteOpra.Line3,
                    }
                },
                new AudioRouteOpra
                {
                    Input = InputRouteOpra.Line1,
                    Outputs = new List<OutputRouteOpra>
                    {
                        OutputRouteOpra.Line2,
                        OutputRouteOpra.Line4,
                    }
                },
                new AudioRouteOpra
                {
                    Input = InputRouteOpra.Line2,
                    Outputs = new List<OutputRouteOpra>
                    {
                        OutputRouteOpra.Line1,
                        OutputRouteOpra.Line3,
                    }
                },
            };
        }

        /// <summary>
        /// The comparisons are checked in turn and the first match wins, so V2p2 returns 25. Any
        /// enum value not listed here falls through to -1, which callers must treat as unrecognized
        /// rather than as a bias value.
        /// </summary>
        private int GetMicrophoneBiasValue(MicBiasVoltage voltage)
        {
            if (voltage == MicBiasVoltage.None) return 0;
            if (voltage == MicBiasVoltage.V1p8) return 20;
            if (voltage == MicBiasVoltage.V2p2) return 25;
            if (voltage == MicBiasVoltage.V3p0) return 33;
            return -1;
        }

        #region Test

        public void StartDebugTimer(int intervalInSeconds)
        {
            // Stopping first means the earlier timer no longer raises Elapsed once the field is
            // overwritten, so two timers never fire side by side.
            StopDebugTimer();
            _debugTimer = new Timer();
            _debugTimer.Elapsed += OnDebugTimedEvent;
            // Interval is in milliseconds, so 5 seconds becomes 5000. Zero or a negative count
            // gives an interval of 0 or less, which Timer rejects with an ArgumentException.
            // Counts above 2147483 overflow the int multiplication.
            _debugTimer.Interval = intervalInSeconds * 1000;
            // Enabling starts the timer, and since AutoReset defaults to true it fires repeatedly
            // until stopped.
            _debugTimer.Enabled = true;
        }

        public void StopDebugTimer()
        {
            // The null check lets this run before any timer exists. The stopped timer stays in the
            // field until StartDebugTimer replaces it.
            _debugTimer?.Stop();
        }

        private void OnDebugTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
        }
        
        #endregion
        

        #region Utilities

        /// <summary>
        /// Passing this as the source lets the logging service attribute each entry to this service
        /// instance.
        /// </summary>
        private void AddToLog(LogLevel level, string message)
        {
            _loggingService.AddToLog(this, level, message);
        }

        #endregion
    }
}
