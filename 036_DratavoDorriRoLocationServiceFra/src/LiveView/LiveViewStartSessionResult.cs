/*
 * Returns the outcome of starting a live view session, built by one of two factories:
 * CreateSuccess with the current positions, or CreateError with an error code and data.
 * PrintMembers adds the positions to the record's ToString text.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

public record LiveViewStartSessionResult : LocationServiceResult
{
    private readonly IReadOnlyCollection<LiveViewIndoorPosition> _positions;

    public IReadOnlyCollection<LiveViewIndoorPosition> Positions
    {
        get => _positions;
        init => _positions = value;
    }

    public static LiveViewStartSessionResult CreateSuccess(IReadOnlyCollection<LiveViewIndoorPosition> positions)
        => new() { Positions = positions};

    public static LiveViewStartSessionResult CreateError(string errorCode, Dictionary<string, string> errorData)
        => new() { ErrorCode = errorCode, ErrorData = errorData };

    protected override bool PrintMembers(StringBuilder builder)
    {
        // The leading comma only makes sense after base members, so positions are appended only
        // when the base wrote some; true is returned either way.
        if (base.PrintMembers(builder))
        {
            builder.Append(", Positions:[");
            builder.AppendJoin(", ", Positions);
            builder.Append(']');
        }
        return true;
    }

    /// <summary>
    /// CreateError sets no positions, so this keeps Positions an empty array rather than null.
    /// </summary>
    public LiveViewStartSessionResult() => _positions = Array.Empty<LiveViewIndoorPosition>();
}
