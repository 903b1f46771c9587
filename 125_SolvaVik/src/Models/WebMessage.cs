/*
 * Typed message with an optional payload; ToString gives the type alone, or "Type: payload" when a
 * payload is set.
 */
using SolvaVik.Enums;

namespace SolvaVik.Models;

public class WebMessage
{
    public WebMessageType Type { get; set; }
    public string? Payload { get; set; }

    public override string ToString()
    {
        return $"{Type}{(Payload != null ? ": " + Payload : "")}";
    }
}
