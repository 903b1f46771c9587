/*
 * Pairs a type label with an untyped payload for finder listeners.
 */
using System;

namespace Application.Features.FMD.AbstractionLayer.Models;
public record FinderData
{
    public required string Type { get; set; }
    public required object Data { get; set; }
}
