/*
 * Describes one agent instance as a JSON record. Id, ComponentId, HostName (as "name") and
 * IsRunning (as "online") have explicit JSON names. The three timestamps, AppVersion and Fqdn use
 * the serializer's default naming.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.VideoAgent.Contracts.Models;

public sealed record XvaInstance
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("componentId")]
    public required Guid ComponentId { get; set; }

    [JsonPropertyName("name")]
    public required string HostName { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime LastCheckinTime { get; set; }

    public DateTime StopTime { get; set; }

    [JsonPropertyName("online")]
    public bool IsRunning { get; set; }

    /// <summary>
    /// As a required member, it has to be set in every object initializer.
    /// </summary>
    public required string AppVersion { get; set; }

    public required string Fqdn { get; set; }
}
