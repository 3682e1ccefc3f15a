/*
 * Declares the contract for writing a message, tagged with its source, at an NLog level.
 */
using NLog;

namespace DalveFen.Logger.Core.Services
{
    public interface ILoggingService
    {
        public void AddToLog(object source, LogLevel level, string message);
    }
}
