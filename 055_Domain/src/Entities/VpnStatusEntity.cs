/*
 * Audited VPN state; ConnectType is an int and, not being required, defaults to 0.
 */
using Domain.Abstractions;

namespace Domain.Entities;

public record VpnStatusEntity : BaseAuditableEntity
{
    public int ConnectType { get; set; }
    public bool IsVpnActive { get; set; }
}
