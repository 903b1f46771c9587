/*
 * Writes debug and error messages to an IProgramTrace under one fixed log name. LogError appends
 * the exception's stack trace after a newline, not the exception's message.
 */
using System;

using Dratavo.Diagnostics;

namespace Dratavo.PackageStudio.Utils;

internal static class ProgramTraceExtensions
{
    private const string LogName = "IPackageStudioService";

    public static void LogDebug(this IProgramTrace trace, string message)
    {
        trace.Write(TraceLevel.DebugInfo, LogName, message);
    }

    public static void LogError(this IProgramTrace trace, string message, Exception exception)
    {
        trace.Write(TraceLevel.Error, LogName, message + "\n" + exception.StackTrace);
    }
}
