/*
 * Records the steps of setting up a stream. Each event holds a code, a timestamp and a success
 * flag, and a code counts as a success when it is a nonzero multiple of 100. StreamSetupResult
 * collects the events, and AddEvent clears Result on the first failing code.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

public class StreamSetupEvent
{
    /// <summary>
    /// Leaves Timestamp at its default and Success false until they are assigned.
    /// </summary>
    public StreamSetupEvent()
    {

    }

    public StreamSetupEvent(StreamSetupEventCode code)
    {
        Code = code;
        // For example, code 200 succeeds, while codes 201 and 0 do not.
        Success = (int) code % 100 == 0 && (int) code != 0;
        Timestamp = DateTimeOffset.UtcNow;
    }

    [JsonPropertyName("ts")]
    public DateTimeOffset Timestamp { get; set; }

    [JsonPropertyName("code")]
    public StreamSetupEventCode Code { get; set; }

    [JsonPropertyName("success")]
    public bool Success { get; set; }
}

public class StreamSetupResult
{
    public List<StreamSetupEvent> Events { get; } = [];

    /// <summary>
    /// Starts true, and AddEvent never sets it back to true once it has been cleared.
    /// </summary>
    public bool Result { get; set; } = true;

    public int XvaStreamId { get; set; }

    public FrameEncoding VideoEncoding { get; set; }

    public void AddEvent(StreamSetupEventCode code)
    {
        var eventInstance = new StreamSetupEvent
        {
            Code = code,
            Timestamp = DateTimeOffset.Now,
            Success = (int) code % 100 == 0 && (int) code != 0
        };

        if (!eventInstance.Success)
        {
            Result = false;
        }

        Events.Add(eventInstance);
    }
}
