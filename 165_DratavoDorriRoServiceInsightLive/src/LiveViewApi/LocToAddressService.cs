/*
 * Adds reverse-geocoded addresses to a JSON device list. AddAddressesAsync picks one location
 * string per device from its main provider entry and splits these into groups of 100.
 * AggregateBatchCall posts each group through CreateBatchObject and CallAzureApiAsync, with at
 * most 10 calls running at once and a pause after every 10. Replies come back in group order, so
 * each reply item is mapped back to its device by position and becomes an address entry appended
 * to that device's tLst. If the input has no devLst, the original string is returned unchanged.
 */
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

using log4net;

using Dratavo.DorriRo.LocationService.Framework.Core.EntityTypes.Common;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.LiveViewApi;

/// <summary>
/// Service for converting locations to addresses using Azure Batch API.
/// </summary>
internal sealed class LocToAddressService : ILocToAddressService
{
    /// <summary>
    /// The Azure API endpoint.
    /// </summary>
    private const string azureUrl = "https://atlas.microsoft.com/search/address/reverse/batch/sync/json";
    private static readonly ILog _log = LogManager.GetLogger(typeof(LocToAddressService));

    /// <inheritdoc/>
    public async Task<string> AddAddressesAsync(string devicesResponse, string azureToken)
    {
        // Malformed JSON makes Parse throw, and a root that is not an object makes AsObject throw;
        // only a missing or null devLst takes the early return.
        var responseObject = JsonNode.Parse(devicesResponse)?.AsObject();
        var deviceArray = responseObject?["devLst"]?.AsArray();
        if (deviceArray is null)
        {
            return devicesResponse;
        }

        // These two lists run in parallel with one slot per device, in device order. Devices
        // without a usable location get empty strings, so list index always equals device index
        // and replies can be matched back by position.
        var locationValues = new List<string>(deviceArray.Count);
        var locationTypes = new List<string>(deviceArray.Count);
        foreach (var device in deviceArray)
        {
            var locationArray = device?["tLst"]?.AsArray();
            if (locationArray is null)
            {
                locationValues.Add(string.Empty);
                locationTypes.Add(string.Empty);
                continue;
            }

            // Only the first entry whose tId is the main provider is used.
            var mainLocation = locationArray.FirstOrDefault(t => t?["tId"]?.GetValue<int>() == (int)LocationProviderId.Main);
            if (mainLocation is not null)
            {
                var valueArray = mainLocation["vLst"]?.AsArray();

                var locationValue = null as string;
                var locationType = null as int?;
                // A single value is taken as it stands, even when its v or t is missing, which
                // gives empty strings.
                if (valueArray?.Count == 1)
                {
                    locationTypes.Add(valueArray[0]?["t"]?.ToString() ?? string.Empty);
                    locationValues.Add(valueArray[0]?["v"]?.ToString() ?? string.Empty);
                    continue;
                }

                if (valueArray is not null)
                {
                    foreach (var valueNode in valueArray)
                    {
                        if (valueNode is JsonObject valueObj && valueObj.ContainsKey("v") && valueObj.ContainsKey("t"))
                        {
                            // The highest t wins, and because of the <= the later entry wins a
                            // tie. For example, entries (t=1,"a"), (t=3,"b"), (t=3,"c") end with
                            // type 3 and value "c".
                            var valueType = (int)valueObj["t"]!;
                            if (locationType is null || locationType <= valueType)
                            {
                                locationType = valueType;
                                locationValue = valueObj["v"]?.ToString();
                            }
                        }
                    }
                }

                // An empty or missing chosen value falls through to the empty placeholders below.
                if (!string.IsNullOrEmpty(locationValue))
                {
                    locationTypes.Add(locationType!.Value.ToString(NumberFormatInfo.InvariantInfo));
                    locationValues.Add(locationValue!);
                    continue;
                }
            }

            locationTypes.Add(string.Empty);
            locationValues.Add(string.Empty);
        }

        // Index divided by 100 picks the group, so 250 devices give batches of 100, 100 and 50.
        // Empty location strings are still sent so that positions stay aligned.
        var batches = locationValues.Select((value, index) => new { value, index }).GroupBy(x => x.index / 100).Select(group => group.Select(x => x.value).ToList()).ToList();
        // The result holds one node per batch in submission order, with null where a call failed
        // or returned a non-success status.
        var task = await AggregateBatchCall(batches, azureToken);

        for (int group = 0; group < task.Count; group++)
        {
            var batchItems = task[group]?["batchItems"]?.AsArray();
            if (batchItems is not null)
            {
                for (int batch = 0; batch < batchItems.Count; batch++)
                {
                    // For example, group 2 and item 5 map to device 205. The break stops reply
                    // items that go past the number of devices.
                    var deviceIndex = group * 100 + batch;
                    if (deviceIndex >= deviceArray.Count)
                    {
                        break;
                    }

                    var batchItemResponse = batchItems[batch]?["response"];
                    // Devices without a tLst get no address entry, and their reply item is
                    // ignored.
                    var deviceLocationArray = deviceArray[deviceIndex]?["tLst"]?.AsArray();
                    var locationTypeDescription = locationTypes[deviceIndex];
                    if (deviceLocationArray is not null)
                    {
                        // A missing item or response still adds an entry: six null fields that
                        // match the six-field address layout, with an empty type.
                        if (batchItems[batch] is null || batchItemResponse is null)
                        {
                            deviceLocationArray.Add(
                                new JsonObject
                                {
                                    ["tId"] = (int)LocationProviderId.Address,
                                    ["vLst"] = new JsonArray {
                                        new JsonObject {
                                            ["v"] = "null,null,null,null,null,null",
                                            ["t"] = string.Empty,
                                        },
                                    },
                                }
                            );
                        }
                        else
                        {
                            // Only the first returned address is used. Municipality and localName
                            // stand in for each other, and the extended postal code is preferred.
                            // Missing fields interpolate as empty text, so the value keeps its six
                            // comma-separated positions.
                            var address = batchItemResponse["addresses"]?[0]?["address"];
                            var streetNameAndNumber = address?["streetNameAndNumber"];
                            var municipality = address?["municipality"] ?? address?["localName"];
                            var localName = address?["localName"] ?? address?["municipality"];
                            var countrySubdivisionName = address?["countrySubdivisionName"];
                            var countryName = address?["country"];
                            var postalCode = address?["extendedPostalCode"] ?? address?["postalCode"];

                            deviceLocationArray.Add(
                                new JsonObject
                                {
                                    ["tId"] = (int)LocationProviderId.Address,
                                    ["vLst"] = new JsonArray {
                                        new JsonObject {
                                            ["v"] =  $"{streetNameAndNumber},{municipality},{localName},{countrySubdivisionName},{countryName},{postalCode}",
                                            ["t"] = locationTypeDescription,
                                        },
                                    },
                                }
                            );
                        }
                    }
                }
            }
        }

        // responseObject cannot be null here because deviceArray came from it. The appended
        // entries live in the same tree, so they appear in the output.
        var finaljson = responseObject.ToJsonString(null);

        return finaljson;
    }

    /// <summary>
    /// Aggregates batch calls with concurrency limit of 10.
    /// </summary>
    /// <param name="batches">List of batches</param>
    /// <returns>Array of JsonNodes</returns>
    private static async Task<List<JsonNode>> AggregateBatchCall(List<List<string>> batches, string azureToken)
    {
        var jsonNodes = new List<JsonNode>();
        // The semaphore caps how many calls are in flight. WaitAsync runs before each task starts,
        // and Release in finally frees the slot even when a call throws.
        using var semaphore = new SemaphoreSlim(10);
        var tasks = new List<Task<JsonNode>>();

        foreach (var batch in batches)
        {
            await semaphore.WaitAsync();

            var task = Task.Run(async () =>
            {
                try
                {
                    return await CallAzureApiAsync(CreateBatchObject(batch), azureToken);
                }
                catch (Exception ex)
                {
                    // A failed batch yields a null entry instead of being dropped, so later groups
                    // still map to the right devices.
                    _log.Error($"Error processing batch", ex);
                    return null;
                }
                finally
                {
                    semaphore.Release();
                }
            });

            tasks.Add(task);

            // After every 10 tasks, the loop waits for all of them and then pauses 1.3 seconds.
            // WhenAll returns results in task order, which keeps jsonNodes aligned with batches.
            if (tasks.Count == 10)
            {
                var results = await Task.WhenAll(tasks);
                jsonNodes.AddRange(results);
                tasks.Clear();

                // Wait 1.3 seconds after a batch
                await Task.Delay(1300);
            }
        }

        // This collects the final group of fewer than 10 tasks, which the loop's check never
        // reaches.
        if (tasks.Count > 0)
        {
            var results = await Task.WhenAll(tasks);
            jsonNodes.AddRange(results);
        }

        return jsonNodes;
    }

    /// <summary>
    /// Creates a batch object for the Azure API from a JsonArray based on queries.
    /// </summary>
    private static JsonObject CreateBatchObject(List<string> batch)
    {
        // There is one query item per location, in the same order, so reply items line up with the
        // locations in the batch.
        return new JsonObject
        {
            ["batchItems"] = new JsonArray(
                [.. batch.Select(location => new JsonObject
                {
                    ["query"] = "?query=" + location,
                })]
            ),
        };
    }

    /// <summary>
    /// Calls the Azure API with the provided batch request.
    /// </summary>
    /// <param name="batchRequest">Batch request object</param>
    /// <returns>JsonNode response</returns>
    private static async Task<JsonNode?> CallAzureApiAsync(JsonObject batchRequest, string azureToken)
    {
        using var httpClient = new HttpClient();
        // The token travels as the subscription-key query parameter, with API version 1.0.
        var url = $"{azureUrl}?api-version=1.0&subscription-key={azureToken}";
        using var content = new StringContent(batchRequest.ToString(), Encoding.UTF8, "application/json");

        using var response = await httpClient.PostAsync(url, content);
        // A non-success status returns null, which the caller treats the same as a failure.
        // Exceptions from PostAsync or Parse propagate to AggregateBatchCall's catch.
        if (response.IsSuccessStatusCode)
        {
            var jsonString = await response.Content.ReadAsStringAsync();
            return JsonNode.Parse(jsonString);
        }

        return null;
    }
}
