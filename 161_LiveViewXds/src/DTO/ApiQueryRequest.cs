/*
 * Holds a query string, integer waiting times keyed by name, an optional flag for including
 * offline items, and a shared key.
 */
using System.Collections.Generic;

namespace LiveView.Xds.DTO;

public class ApiQueryRequest
{
    public string Query { get; set; }

    public Dictionary<string, int> WaitingTimes { get; set; }

    public bool? IncludeOffline { get; set; }

    public string AzureSharedKey { get; set; }
}
