/*
 * Writes messages through an NLog logger configured per environment. The constructor reads
 * ASPNETCORE_ENVIRONMENT from the process, then the machine scope, and falls back to "Production".
 * It loads NLog.<environment>.config and sets that configuration's "logLevel" variable. It then
 * reconfigures existing loggers so the level reaches them. AddToLog prefixes each message with the
 * source object's runtime type name.
 */
using System;
using Microsoft.Extensions.Configuration;
using NLog;
using NLog.Web;

namespace DalveFen.Logger.Core.Services
{
    public class LoggingService : ILoggingService
    {
        private ILogger _logger;
        private readonly IConfiguration _configuration;
        public LoggingService(IConfiguration configuration )
        {
            _configuration = configuration;
            string environment = Environment.GetEnvironmentVariable(@"ASPNETCORE_ENVIRONMENT") ??
                Environment.GetEnvironmentVariable(@"ASPNETCORE_ENVIRONMENT", EnvironmentVariableTarget.Machine) ??
                    "Production";
            var configurationFile = $"NLog.{environment}.config";
            _logger = NLogBuilder.ConfigureNLog(configurationFile).GetCurrentClassLogger();
            // This must follow ConfigureNLog, because LogManager.Configuration is the file just
            // loaded; ReconfigExistingLoggers then applies the variable to _logger, which was
            // created before it was set.
            LogManager.Configuration.Variables["logLevel"] = GetLogLevelBasedOnEnvironment(environment);
            LogManager.ReconfigExistingLoggers();
        }
        public void AddToLog(object source, LogLevel level, string message)
        {
            // A null source throws NullReferenceException from GetType before anything is logged.
            _logger.Log(level, $"-[{source.GetType().Name}] - {message}");
        }
        private string GetLogLevelBasedOnEnvironment(string environment)
        {
            // The level comes only from the "Debug:LogLevel" configuration key, for example
            // "Info"; a missing or empty value gives "Error".
            var debugLogLevel = _configuration["Debug:LogLevel"];

            if (!string.IsNullOrEmpty(debugLogLevel))
                return debugLogLevel;
            
            return "Error";
        }
    }
}
