/*
 * Contract for forwarding a LogMessage to the application's logger.
 */
using SolvaVik.Models;

namespace SolvaVik.Interfaces;

public interface ILogHandler
{
    void LogMessage(LogMessage logMessage);
}
