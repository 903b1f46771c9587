/*
 * Holds one required log level string that must be set when the record is created.
 */
using System.Diagnostics.CodeAnalysis;

namespace Application.Core.PridaraBus;

internal record LogDetails
{
    public required string LogLevel { get; set; }
}
