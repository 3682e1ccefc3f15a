/*
 * Reconnect back-off for the SignalR client. The delay grows in steps as the retry count rises,
 * and every attempt is logged at Error level.
 */
using Microsoft.AspNetCore.SignalR.Client;
using NLog;
using DalveFen.Logger.Core.Services;
using System;

namespace DalveFen.Core.Services.MessageService.Policies
{
    public class SignalRRetryPolicy : IRetryPolicy
    {
        private readonly ILoggingService _loggingService;

        public SignalRRetryPolicy(ILoggingService loggingService)
        {
            _loggingService = loggingService;
        }

        public TimeSpan? NextRetryDelay(RetryContext retryContext)
        {
            // Integer division puts retries 0–49 at 1 s, 50–249 at 30 s, and 250 or more at 1 min.
            // For example, a count of 120 gives group 2 and a 30 s wait.
            var groupNumber = retryContext.PreviousRetryCount / 50;

            _loggingService.AddToLog(this, LogLevel.Error, $"Retry #{retryContext.PreviousRetryCount} for {retryContext.RetryReason}, after waiting {retryContext.ElapsedTime} seconds");

            // A delay is returned on every path and never null, so the client keeps retrying
            // without limit.
            if (groupNumber < 1)
                return new TimeSpan(0, 0, 1);
            else if (groupNumber < 5)
                return new TimeSpan(0, 0, 30);
            else
                return new TimeSpan(0, 1, 0);
        }
    }
}
