/*
 * Turns a JSON object into the matching concrete FindDeviceBaseMessage record, and writes such
 * records back out. Read first scans a copy of the reader for the object's top-level "typ" and
 * "mode" string properties. It then picks the record type from that pair and deserializes the
 * whole object from the untouched original reader, using the same options. A pair with no matching
 * arm raises JsonException. Write serializes by the value's runtime type, so the derived record's
 * own properties are emitted rather than only the base ones.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

internal class MessageJsonConverter : JsonConverter<FindDeviceBaseMessage>
{
    /// <summary>
    /// Receives the reader on the value's first token, which for these messages is the object's
    /// StartObject; GetTypeAndMode measures depth from that position.
    /// </summary>
    public override FindDeviceBaseMessage Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Utf8JsonReader is a struct, so this assignment copies its position. The scan advances
        // only the copy, which leaves reader at the object start, so the chosen Deserialize call
        // consumes the whole object, including the typ and mode properties the scan already
        // passed.
        var readerClone = reader;
        (string type, string mode) = GetTypeAndMode(ref readerClone);

        // Each arm compares the "typ" text with an enum member name taken via nameof, and the
        // "mode" text with Mode.req, Mode.resp or Mode.notify as strings; both comparisons are
        // exact and case-sensitive. For example, {"typ":"GetFloor","mode":"resp",...} yields a
        // GetFloorResponse, while "getfloor", or GetFloor with mode "notify", reaches the throw
        // arm. Several types accept only req, and FindFeed accepts only notify. No two arms share
        // a type and mode pair, so arm order does not change the result. The throw arm is also
        // reached when typ or mode was missing, empty or not a string, because GetTypeAndMode then
        // returns an empty string for it.
        return type switch
        {
            nameof(TrkType.TrkStart) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<TrackStartRequest>(ref reader, options),
            nameof(TrkType.TrkStart) when mode == Mode.resp.ToString() => JsonSerializer.Deserialize<TrackStartResponse>(ref reader, options),
            nameof(TrkType.DeviceAction) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<DeviceActionRequest>(ref reader, options),
            nameof(TrkType.DeviceAction) when mode == Mode.resp.ToString() => JsonSerializer.Deserialize<DeviceActionResponse>(ref reader, options),
            nameof(FindDeviceType.FindHuntStart) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<HuntStartRequest>(ref reader, options),
            nameof(FindDeviceType.FindHuntStart) when mode == Mode.resp.ToString() => JsonSerializer.Deserialize<HuntStartRequest>(ref reader, options),
            nameof(FindDeviceType.FindHuntBegin) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<HuntMessage>(ref reader, options),
            nameof(FindDeviceType.FindHuntInfo) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<HuntMessage>(ref reader, options),
            nameof(FindDeviceType.FindHuntFound) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<HuntMessage>(ref reader, options),
            nameof(FindDeviceType.FindHuntStop) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<HuntMessage>(ref reader, options),
            nameof(FindDeviceType.FindHuntGetDevInfo) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<DeviceInfoRequest>(ref reader, options),
            nameof(FindDeviceType.FindHuntGetDevInfo) when mode == Mode.resp.ToString() => JsonSerializer.Deserialize<DeviceInfoResponse>(ref reader, options),
            nameof(FindDeviceType.FindHuntGetNearDev) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<NearbyDevicesRequest>(ref reader, options),
            nameof(FindDeviceType.FindHuntGetNearDev) when mode == Mode.resp.ToString() => JsonSerializer.Deserialize<NearbyDevicesResponse>(ref reader, options),
            nameof(FindDeviceType.FindHuntGetNearDevInfo) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<NearbyDeviceInfoResponse>(ref reader, options),
            nameof(FindDeviceType.FindHuntGetNearDevInfo) when mode == Mode.resp.ToString() => JsonSerializer.Deserialize<NearbyDeviceInfoResponse>(ref reader, options),
            nameof(FindDeviceType.FindHuntSessKeepAlive) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<GetSessionRequest>(ref reader, options),
            nameof(FindDeviceType.FindHuntLockSess) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<GetSessionRequest>(ref reader, options),
            nameof(FindDeviceType.FindHuntUnlockSess) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<GetSessionRequest>(ref reader, options),
            nameof(FindDeviceType.GetMcInstance) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<GetMcInstanceRequest>(ref reader, options),
            nameof(FindDeviceType.GetMcInstance) when mode == Mode.resp.ToString() => JsonSerializer.Deserialize<GetMcInstanceResponse>(ref reader, options),
            nameof(FindDeviceType.FindHuntGetSessLst) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<DeviceInfoRequest>(ref reader, options),
            nameof(FindDeviceType.FindHuntGetSessLst) when mode == Mode.resp.ToString() => JsonSerializer.Deserialize<GetSessionResponse>(ref reader, options),
            nameof(FindDeviceType.FindHuntGetSessInfo) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<GetSessionRequest>(ref reader, options),
            nameof(FindDeviceType.FindHuntGetSessInfo) when mode == Mode.resp.ToString() => JsonSerializer.Deserialize<SessionInfoResponse>(ref reader, options),
            nameof(FindDeviceType.FindHuntClearSessLog) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<SessionInfoResponse>(ref reader, options),
            nameof(FindDeviceType.GetCustomAttributes) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<DeviceGroupBaseRequest>(ref reader, options),
            nameof(FindDeviceType.GetCustomAttributes) when mode == Mode.resp.ToString() => JsonSerializer.Deserialize<GetCustomAttributeResponse>(ref reader, options),
            nameof(FindDeviceType.GetDevicesByFilter) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<GetDeviceRequest>(ref reader, options),
            nameof(FindDeviceType.GetDevicesByFilter) when mode == Mode.resp.ToString() => JsonSerializer.Deserialize<GetDeviceResponse>(ref reader, options),
            nameof(FindDeviceType.DeviceSearch) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<DeviceSearchRequest>(ref reader, options),
            nameof(FindDeviceType.DeviceSearch) when mode == Mode.resp.ToString() => JsonSerializer.Deserialize<GetDeviceResponse>(ref reader, options),
            nameof(FindDeviceType.DeviceHuntStatus) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<DeviceHuntStatusRequest>(ref reader, options),
            nameof(FindDeviceType.DeviceHuntStatus) when mode == Mode.resp.ToString() => JsonSerializer.Deserialize<DeviceHuntStatusResponse>(ref reader, options),
            nameof(FindDeviceType.MarkDeviceLostStatus) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<MarkDeviceLostRequest>(ref reader, options),
            nameof(FindDeviceType.MarkDeviceLostStatus) when mode == Mode.resp.ToString() => JsonSerializer.Deserialize<MarkDeviceLostRequest>(ref reader, options),
            nameof(FindDeviceType.FindStart) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<FindStartRequest>(ref reader, options),
            nameof(FindDeviceType.SnoozeDevice) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<SnoozeDeviceRequest>(ref reader, options),
            nameof(FindDeviceType.SnoozeDevice) when mode == Mode.resp.ToString() => JsonSerializer.Deserialize<SnoozeDeviceRequest>(ref reader, options),
            nameof(FindDeviceType.UnsnoozeDevice) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<UnsnoozeDeviceRequest>(ref reader, options),
            nameof(FindDeviceType.UnsnoozeDevice) when mode == Mode.resp.ToString() => JsonSerializer.Deserialize<UnsnoozeDeviceRequest>(ref reader, options),
            nameof(FindDeviceType.GetFloor) when mode == Mode.req.ToString() => JsonSerializer.Deserialize<GetFloorRequest>(ref reader, options),
            nameof(FindDeviceType.GetFloor) when mode == Mode.resp.ToString() => JsonSerializer.Deserialize<GetFloorResponse>(ref reader, options),
            nameof(FindDeviceType.FindFeed) when mode == Mode.notify.ToString() => JsonSerializer.Deserialize<FindFeed>(ref reader, options),
            _ => throw new JsonException("Unknown message type: " + type + " and mode : " + mode)
        };
    }

    /// <summary>
    /// Reads forward from the reader's current token and returns the string values of the object's
    /// own "typ" and "mode" properties, or an empty string for any value it does not find. It moves
    /// the reader it is given, which is why Read passes it a copy.
    /// </summary>
    private static (string type, string mode)GetTypeAndMode(ref Utf8JsonReader reader)
    {
        var type = string.Empty;
        var mode = string.Empty;
        // Direct properties of the object that starts at this token sit exactly one level deeper.
        // The depth + 1 test therefore accepts only those properties and ignores a "typ" or "mode"
        // inside a nested object, such as the hDev block of a hunt start request.
        var depth = reader.CurrentDepth;
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.PropertyName && reader.CurrentDepth == depth + 1)
            {
                var propertyName = reader.GetString();
                switch (propertyName)
                {
                    case "typ":
                        // Moves onto the property's value. A number, null, object or array value
                        // leaves type empty. If the value is an object or array, the outer loop
                        // then walks through its contents, and the depth test keeps any nested
                        // property names from matching.
                        reader.Read();
                        if (reader.TokenType == JsonTokenType.String)
                        {
                            // If typ appears twice before mode has been found, the later value
                            // overwrites the earlier one.
                            type = reader.GetString();
                        }

                        break;

                    case "mode":
                        // Same handling as typ: only a string value is taken.
                        reader.Read();
                        if (reader.TokenType == JsonTokenType.String)
                        {
                            mode = reader.GetString();
                        }

                        break;
                }

                // The scan ends once both values are non-empty, whichever property comes first.
                // For example, {"mode":"req","typ":"FindStart","x":1} stops right after the typ
                // value and never reaches "x". A missing or empty value keeps the loop going until
                // Read returns false.
                if (!string.IsNullOrEmpty(type) && !string.IsNullOrEmpty(mode))
                {
                    break;
                }
            }
        }

        return (type, mode);
    }

    public override void Write(Utf8JsonWriter writer, FindDeviceBaseMessage value, JsonSerializerOptions options)
    {
        // Passing value.GetType() rather than the declared base type makes the serializer use the
        // runtime record's contract. A GetFloorResponse, for instance, is then written with its
        // own properties alongside the inherited ones.
        JsonSerializer.Serialize(writer, value, value.GetType(), options);
    }
}
