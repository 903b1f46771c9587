/*
 * Answers speed test requests according to their type string. A ping request checks reachability
 * with one ping, then asks the ping API for timing data. A download or upload request times one
 * comm test message round trip and converts the size into a per-second figure. Unknown types,
 * invalid input, failed pings and missing responses come back as results carrying explanatory Data
 * text and an error code where one is set, rather than as exceptions. Ping statuses are mapped
 * onto the domain's PingErrorType.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net.NetworkInformation;
using Application.Abstractions;
using Application.Core.Comm;
using Application.Features.LiveView.Contracts.Incoming;
using Application.Features.LiveView.Contracts.Outgoing;
using Domain.Enums;
using Microsoft.Extensions.Logging;
using Dratavo.Comm.Protocol;

namespace Application.Features.LiveView;

public class LiveViewNetworkService(
    IPingApi pingApi,
    ICommManagerService comm,
    ILogger<LiveViewNetworkService> logger) : ILiveViewNetworkService
{
    public async Task<SpeedTestResult> GetResult(SpeedTestMessage msg)
    {
        // Matching is case-sensitive and exact. For example, "PING" falls to the default branch,
        // which names the type in Data and sets UnknownError.
        return msg.Type switch
        {
            "ping" => GetPingResult(msg),
            "dnl"  => await GetDownloadSpeed(msg),
            "upl"  => await GetUploadSpeed(msg),
            _      => new SpeedTestResult
            {
                Type  = msg.Type,
                Data  = $"{msg.Type} is not compatible",
                Error = (int)PingErrorType.UnknownError
            }
        };
    }

    private SpeedTestResult GetPingResult(SpeedTestMessage msg)
    {
        // Both null and empty destinations are rejected before any Ping object is created.
        if (string.IsNullOrEmpty(msg.Destination))
        {
            return new SpeedTestResult
            {
                Type  = msg.Type,
                Data  = "Destination is empty",
                Error = (int)PingErrorType.UnknownError
            };
        }

        // Only zero is rejected here. Any other count is passed unchanged to the ping API.
        if (msg.Count == 0)
        {
            return new SpeedTestResult
            {
                Type  = msg.Type,
                Data  = "Counter is zero",
                Error = (int)PingErrorType.UnknownError
            };
        }

        using var ping = new Ping();
        try
        {
            // This single synchronous ping, with a 1000 ms timeout, blocks the calling thread. It
            // acts as a reachability check, and the Count samples are gathered only when it
            // succeeds.
            var reply = ping.Send(msg.Destination, 1000);
            if (reply.Status == IPStatus.Success)
            {
                var (ms, data) = pingApi.GetPingData(msg.Destination, msg.Count);
                return new SpeedTestResult
                {
                    Type  = msg.Type,
                    Speed = ms,
                    Data  = data
                };
            }

            // A non-success status becomes a domain error, with its message text taken from the
            // enum's GetMessage.
            var pktError = GetPingErrorType(reply.Status);
            return new SpeedTestResult
            {
                Type  = msg.Type,
                Data  = pktError.GetMessage(),
                Error = (int)pktError
            };
        }
        catch (PingException e) when (e.InnerException is System.Net.Sockets.SocketException)
        {
            // A PingException that wraps a SocketException is reported as Unavailable without
            // logging. Any other exception falls to the general catch, which logs it and reports
            // UnknownError.
            return new SpeedTestResult
            {
                Type  = msg.Type,
                Data  = PingErrorType.Unavailable.GetMessage(),
                Error = (int)PingErrorType.Unavailable
            };
        }
        catch (Exception e)
        {
            logger.LogError("Ping response is failed :{Error}", e);
            return new SpeedTestResult
            {
                Type  = msg.Type,
                Data  = PingErrorType.UnknownError.GetMessage(),
                Error = (int)PingErrorType.UnknownError
            };
        }
    }

    private async Task<SpeedTestResult> GetDownloadSpeed(SpeedTestMessage msg)
    {
        // A zero size returns speed 0 with explanatory text, but Error is left unset.
        if (msg.Size == 0)
        {
            return new SpeedTestResult
            {
                Type  = msg.Type,
                Speed = 0,
                Data  = "Message size sent by server is 0"
            };
        }

        // The stopwatch covers the whole awaited call: sending the request, the server's work and
        // the reply. The measured time is therefore a full round trip.
        var watch = new Stopwatch();
        watch.Start();
        // The server is asked to return a payload of msg.Size, with compression disabled so the
        // transfer is not shrunk by compression.
        var response = await comm.SendCommTestMsg(new CommTestMsg
        {
            ReturnPayloadSize = msg.Size,
            CompressionLevel = CompressionLevel.NoCompression
        });
        watch.Stop();
        var ms = watch.ElapsedMilliseconds;

        // A null response yields speed 0 and no Error value, like the zero-size case.
        if (response is null)
        {
            return new SpeedTestResult
            {
                Type  = msg.Type,
                Speed = 0,
                Data  = "Server did not respond"
            };
        }

        // Size per elapsed millisecond scaled to per second; 500000 in 250 ms gives 500000 * (1000
        // / 250) = 2000000. An elapsed time under 1 ms is counted as 1 ms.
        var speed = msg.Size * (1000d / Math.Max(ms, 1));
        // The int cast drops the fractional part, so 1234.9 becomes 1234.
        return new SpeedTestResult
        {
            Type  = msg.Type,
            Speed = (int)speed
        };
    }

    private async Task<SpeedTestResult> GetUploadSpeed(SpeedTestMessage msg)
    {
        if (msg.Size == 0)
        {
            return new SpeedTestResult
            {
                Type  = msg.Type,
                Speed = 0,
                Data  = "Message size sent by server is 0"
            };
        }

        var watch = new Stopwatch();
        watch.Start();
        var response = await comm.SendCommTestMsg(new CommTestMsg
        {
            Payload = new byte[msg.Size / 8],
            CompressionLevel = CompressionLevel.NoCompression
        });
        watch.Stop();
        var ms = watch.ElapsedMilliseconds;

        if (response is null)
        {
            return new SpeedTestResult
            {
                Type  = msg.Type,
                Speed = 0,
                Data  = "Server did not respond"
            };
        }

        // The rate uses msg.Size, not the payload length. A Size of 8000 in 100 ms gives 8000 * 10
        // = 80000, and under 1 ms counts as 1 ms.
        var speed = msg.Size * (1000d / Math.Max(ms, 1));
        return new SpeedTestResult
        {
            Type  = msg.Type,
            Speed = (int)speed
        };
    }

    /// <summary>
    /// TtlExpired and TimeExceeded both map to NoReply. Any status not listed, including Success,
    /// maps to UnknownError.
    /// </summary>
    private static PingErrorType GetPingErrorType(IPStatus status)
    {
        return status switch
        {
            IPStatus.TimedOut                  => PingErrorType.TimeOut,
            IPStatus.DestinationProhibited    => PingErrorType.DestinationProhibited,
            IPStatus.DestinationHostUnreachable => PingErrorType.DestinationHostUnreachable,
            IPStatus.TtlExpired                => PingErrorType.NoReply,
            IPStatus.TimeExceeded              => PingErrorType.NoReply,
            _                                  => PingErrorType.UnknownError
        };
    }
}
