/*
 * Exposes a model's Name and Guid Id, both read-only.
 */
using System;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

public interface INamedModel
{
    string Name { get; }

    Guid Id { get; }
}
