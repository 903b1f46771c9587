/*
 * Checks the SpdTst part of a LiveViewMessage and can stamp an error onto each of its entries.
 * Validate requires a JSON array, reads each entry as a SpeedTestEntry and applies rules by type.
 * It stops at the first failure, with a message or short code in error. AttachSpeedTestError
 * rewrites the array as dictionaries that carry that error under "err".
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.RegularExpressions;

using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.Validators
{
    internal static class SpeedTestValidator
    {
        /// <summary>
        /// A domain needs at least one dot and a final label of two or more letters, so
        /// "example.com" passes and "localhost" does not. Each pattern gives up after two seconds
        /// with a RegexMatchTimeoutException.
        /// </summary>
        private static readonly Regex DomainRegex = new Regex(@"^[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$", RegexOptions.None, TimeSpan.FromSeconds(2));
        private static readonly Regex Ipv4Regex = new Regex(@"^(25[0-5]|2[0-4]\d|1\d{2}|[1-9]?\d)(\.(25[0-5]|2[0-4]\d|1\d{2}|[1-9]?\d)){3}$", RegexOptions.None, TimeSpan.FromSeconds(2));
        /// <summary>
        /// Accepts the full eight-group form and the '::'-compressed forms such as "::1" or
        /// "fe80::1"; addresses with an embedded IPv4 tail or a zone suffix do not match.
        /// </summary>
        private static readonly Regex Ipv6Regex = new Regex(@"^(?:[a-fA-F0-9]{1,4}:){7}[a-fA-F0-9]{1,4}$|^((?:[a-fA-F0-9]{1,4}:){1,7}:)$|^((?:[a-fA-F0-9]{1,4}:){1,6}:[a-fA-F0-9]{1,4})$|^((?:[a-fA-F0-9]{1,4}:){1,5}(?::[a-fA-F0-9]{1,4}){1,2})$|^((?:[a-fA-F0-9]{1,4}:){1,4}(?::[a-fA-F0-9]{1,4}){1,3})$|^((?:[a-fA-F0-9]{1,4}:){1,3}(?::[a-fA-F0-9]{1,4}){1,4})$|^((?:[a-fA-F0-9]{1,4}:){1,2}(?::[a-fA-F0-9]{1,4}){1,5})$|^([a-fA-F0-9]{1,4}:(?:(?::[a-fA-F0-9]{1,4}){1,6}))$|^(:(?:(?::[a-fA-F0-9]{1,4}){1,7}|:))$", RegexOptions.None, TimeSpan.FromSeconds(2));

        public static bool Validate(LiveViewMessage message, out string error)
        {
            // Stays empty on success.
            error = string.Empty;

            // Anything other than a JsonElement array fails here, including a value already
            // replaced by AttachSpeedTestError.
            if (message.SpdTst is not JsonElement speedTestElement || speedTestElement.ValueKind != JsonValueKind.Array)
            {
                error = "Invalid payload structure";
                return false;
            }

            // Validate each item in the SpdTst array
            foreach (var item in speedTestElement.EnumerateArray())
            {
                var speedTestItem = JsonSerializer.Deserialize<SpeedTestEntry>(item);

                // A JSON null entry deserializes to null.
                if (speedTestItem == null)
                {
                    error = "Invalid SpdTst entry";
                    return false;
                }

                // Type matching is case-sensitive, so "Ping" or a null type ends in the default
                // branch.
                switch (speedTestItem.Type)
                {
                    case "ping":
                        // Count must be 1 to 5 inclusive.
                        if (speedTestItem.Count is null or < 1 or > 5)
                        {
                            error = "7";
                            return false;
                        }
                        if (string.IsNullOrWhiteSpace(speedTestItem.Destination))
                        {
                            error = "9";
                            return false;
                        }

                        var destination = speedTestItem.Destination.Trim();
                        // The trimmed destination must match at least one of the domain, IPv4 or
                        // IPv6 patterns.
                        if (!DomainRegex.IsMatch(destination) && !Ipv4Regex.IsMatch(destination) && !Ipv6Regex.IsMatch(destination))
                        {
                            error = "9";
                            return false;
                        }
                        break;
                    case "upl":
                    case "dnl":
                        // Size must lie between 1,000,000 and 8,000,000 inclusive.
                        if (speedTestItem.Size is null or < 1000000 or > 8000000)
                        {
                            error = "8";
                            return false;
                        }
                        break;
                    default:
                        error = $"Unknown speed test type: {speedTestItem.Type}";
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces SpdTst with one dictionary per non-null entry; each keeps its original
        /// properties and gains or overwrites "err". SpdTst is then no longer a JsonElement, so a
        /// later Validate call fails and a second call here returns without change.
        /// </summary>
        public static void AttachSpeedTestError(LiveViewMessage message, string error)
        {
            if (message.SpdTst is not JsonElement speedTestElement || speedTestElement.ValueKind != JsonValueKind.Array)
            {
                return;
            }

            var updatedArray = new List<Dictionary<string, object>>();

            foreach (var element in speedTestElement.EnumerateArray())
            {
                var dict = JsonSerializer.Deserialize<Dictionary<string, object>>(element.GetRawText());
                if (dict != null)
                {
                    dict["err"] = error; // Add/overwrite the "err" property
                    updatedArray.Add(dict);
                }
            }

            message.SpdTst = updatedArray; // Assign modified list back to the message
        }

    }
}
