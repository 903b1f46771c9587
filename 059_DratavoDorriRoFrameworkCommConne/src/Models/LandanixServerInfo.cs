/*
 * Immutable description of a LANDANIX server with value equality: two instances are equal when Id,
 * Address and DevicePercentage all match.
 */
using System;

namespace Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Models;

public class LandanixServerInfo
{
    public LandanixServerInfo(byte id, string address, float? devicePercentage)
    {
        Id = id;
        Address = address;
        DevicePercentage = devicePercentage;
    }

    public byte Id { get; private init; }

    public string Address { get; private init; }

    public float? DevicePercentage { get; private init; }

    public override bool Equals(object obj)
    {
        return obj is LandanixServerInfo other &&
               other.Id == Id &&
               other.Address == Address &&
               other.DevicePercentage == DevicePercentage;
    }

    public override int GetHashCode()
    {
        // Hashes the same three fields that Equals compares, so equal instances give equal hash
        // codes.
        return HashCode.Combine(Id, Address, DevicePercentage);
    }
}
