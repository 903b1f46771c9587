/*
 * Builds find-device replies and track-start messages by copying header fields and device ids from
 * an incoming request, then adding command and indoor location fields. Every public track-start
 * builder goes through BuildTrackStartMessage first. The location builders then fill the device
 * location fields only when indoor data is present.
 */
using Ida.Server.McMessages;
using Dratavo.DorriRo.LocationService.Framework.Contracts.FindDevice;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;
using System;
using System.Globalization;
using Landanix.Contracts;
using Landanix.Contracts.Messages.FindDeviceMessages;


namespace Ida.Server.Services.FindDevice;

internal static class FindDeviceExtension
{
    /// <summary>
    /// Mode and status are fixed to a successful response, whatever the incoming message held.
    /// </summary>
    public static void FillHeaderFromMessage(
        this FindDeviceBaseMessage message,
        FindDeviceBaseMessage baseMessage)
    {
        message.Type = baseMessage.Type;
        message.Mode = "resp";
        message.SessionId = baseMessage.SessionId;
        message.State = baseMessage.State;
        message.Status = "ok";
    }

    public static void BuildTrackStartResponseMessage(
        this TrackStartResponse message,
        TrackStartRequest baseMessage,
        FindDeviceInfo findDeviceInfo)
    {
        message.BuildTrackStartMessage(baseMessage);

        //Note: Do not copy deviceenrolledinMC and stunreachable from resource. It will be null. Ignore it. Because we don't
        // have to write to TrackStart.
        message.DeviceData = findDeviceInfo.DeviceData;
    }

    /// <summary>
    /// The hunt device's indoor data is dereferenced directly and must not be null, while null
    /// device data just leaves the device location fields unset.
    /// </summary>
    public static void BuildTrackStartLocationResponseMessage(
        this TrackStartResponse message,
        TrackStartRequest baseMessage,
        IndoorData deviceIndoorData,
        IndoorData huntIndoorData)
    {
        message.BuildTrackStartMessage(baseMessage);

        message.Command = FindDeviceTrackCommand.HuntLocation;

        message.HuntDeviceLocation = FormatCoordinates(huntIndoorData.Position);
        message.HuntDeviceFloorId = huntIndoorData.Position.LocationId.ToString();
        // A missing floor image id is sent as an empty string rather than null.
        message.HuntDeviceFloorImageId = huntIndoorData.LocationImageId?.ToString() ?? string.Empty;

        message.BuildTrackStartLocationRequestMessage(deviceIndoorData);
    }

    public static void BuildTrackStartLocationRequestMessage(
        this TrackStartRequest message,
        TrackStartRequest baseMessage,
        IndoorData deviceIndoorData)
    {
        message.BuildTrackStartMessage(baseMessage);

        message.Command = FindDeviceTrackCommand.HuntLocation;
        // With one argument this call resolves to the private overload below, not to this method.
        message.BuildTrackStartLocationRequestMessage(deviceIndoorData);
    }

    private static void BuildTrackStartLocationRequestMessage(
        this TrackStartRequest message,
        IndoorData? deviceIndoorData)
    {
        if (deviceIndoorData is null) return;

        message.DeviceLocation = FormatCoordinates(deviceIndoorData.Position);
        message.DeviceFloorId = deviceIndoorData.Position.LocationId.ToString();
        message.DeviceFloorImageId = deviceIndoorData.LocationImageId?.ToString() ?? string.Empty;
    }

    private static void BuildTrackStartMessage(
        this TrackStartRequest message,
        TrackStartRequest baseMessage)
    {
        message.FillHeaderFromMessage(baseMessage);

        message.DeviceId = baseMessage.DeviceId;
        message.HuntDeviceId = baseMessage.HuntDeviceId;
    }

    private static string FormatCoordinates(IndoorPosition position)
    {
        // Invariant culture keeps the decimal point fixed, so latitude 43.5 and longitude -79.6
        // give "43.5,-79.6" even on a server whose culture uses decimal commas.
        return string.Create(CultureInfo.InvariantCulture, $"{position.Latitude},{position.Longitude}");
    }
}
