/*
 * Adds reverse-geocoded address entries to a device telemetry JSON document. ReverseGeocodeAsync
 * parses the response and, for each device, picks the value with the largest timestamp from the
 * telemetry entry whose tId is 0. It groups those values into batches of 100 and passes them, with
 * the optional Azure token, to ProcessBatchAsync. Each batch result's batchItems are matched back
 * to devices by position. A new tId -100 entry holding a comma-joined address, or six "null"
 * fields when an item or its response is missing, is appended to that device's tLst before the
 * document is reserialized.
 */
using LiveView.Xds.Models;
using LiveView.Xds.SqlParser;
using MobiControl;
using Dratavo.Comm;
using Dratavo.ValraNix.Framework.RestApi;
using Dratavo.ValraNix.Service.Contracts;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.DorriRo.Framework.CommConnections.XdsToXds;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using System.Security.Principal;
using System.Text.Json;
using Util;
using System.Text.Json.Nodes;
using Azure.AI.OpenAI;
using Azure;
using System.ClientModel;

namespace LiveView.Xds
{
    internal sealed partial class LiveViewService : Landanix.Contracts.ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
    {
        public async Task<string> ReverseGeocodeAsync(string response, string? azureToken)
        {
            // The grouping and the index arithmetic i * batch_size + j both use this value, so
            // they stay aligned.
            var batch_size = 100; // Batch size configuration

            // The root must be a JSON object for AsObject to succeed.
            var json = JsonNode.Parse(response).AsObject();
            var devLst = json["devLst"]?.AsArray();
            // With no devLst the input is returned unchanged and no batch processing runs.
            if (devLst == null)
            {
                return response;
            }

            // Collect all device lists and timestamps
            var allApiResults = new List<string>(devLst.Count);
            // allApiResults and timestamps stay parallel to devLst, one entry per device with
            // empty-string placeholders, so index k in each list refers to device k.
            var timestamps = new List<string>(devLst.Count);

            for (int index = 0; index < devLst.Count; index++)
            {
                var d = devLst[index];
                var tLst = d["tLst"]?.AsArray();
                if (tLst == null)
                {
                    allApiResults.Add("");
                    timestamps.Add("");
                    continue;
                }

                // Only the first tLst entry whose tId is 0 is read. Its vLst holds timestamped
                // values.
                var vLst = tLst.FirstOrDefault(t => t["tId"]?.GetValue<int>() == 0)?["vLst"]?.AsArray();
                if (vLst != null)
                {
                    // A single value is taken as it is, even when it is empty.
                    if (vLst.Count == 1)
                    {
                        timestamps.Add(vLst[0]?["t"]?.ToString() ?? "");
                        allApiResults.Add(vLst[0]?["v"]?.ToString() ?? "");
                        continue;
                    }

                    string valueWithLargestKey = null;
                    int? largestKey = null;

                    foreach (var item in vLst)
                    {
                        if (item is JsonObject jsonObj && jsonObj.ContainsKey("v") && jsonObj.ContainsKey("t"))
                        {
                            // The >= comparison means that among equal t values the later item
                            // wins. For t values 5, 9, 9, the third item's v is kept.
                            if (largestKey == null || (int)jsonObj["t"] >= largestKey)
                            {
                                largestKey = (int)jsonObj["t"];
                                valueWithLargestKey = jsonObj["v"]?.ToString();
                            }
                        }
                    }

                    // A null or empty chosen value falls through to the empty placeholders below.
                    if (!string.IsNullOrEmpty(valueWithLargestKey))
                    {
                        timestamps.Add(largestKey.ToString());
                        allApiResults.Add(valueWithLargestKey);
                        continue;
                    }
                }

                timestamps.Add("");
                allApiResults.Add("");
            }

            // Process in batches
            var results = allApiResults.Select((value, index) => new { value, index })
                   .GroupBy(x => x.index / batch_size)
                   .Select(group => group.Select(x => x.value).ToList())
                   .ToList();

            // For 250 devices, ProcessBatchAsync receives three lists of 100, 100 and 50 values.
            var batchResults = await ProcessBatchAsync(results, azureToken);

            // Update data with results

            for (int i = 0; i < batchResults.Count; i++)
            {
                var batchItems = batchResults[i]["batchItems"]?.AsArray();
                // Devices are located by position, so batch items must come back in the order they
                // were sent. Item 7 of batch 2 is device 207.
                for (int j = 0; j < batchItems.Count; j++)
                {
                    var response1 = batchItems[j]?["response"];
                    JsonNode devValue = devLst[i * batch_size + j];
                    string ts = timestamps[i * batch_size + j];
                    var tLst1 = devValue["tLst"]?.AsArray();
                    if (tLst1 != null)
                    {
                        // The failure entry still carries six comma-separated fields, giving
                        // consumers the same shape, but its timestamp is empty.
                        if (batchItems[j] == null || response1 == null)
                        {
                            tLst1.Add(new JsonObject{
                                ["tId"] = -100,
                                ["vLst"] = new JsonArray(new JsonObject{ ["v"]="null,null,null,null,null,null" , ["t"] =""})
                            });
                        }
                        else
                        {
                            // Get Response Details from the address
                            var address = response1?["addresses"]?[0]?["address"];
                            var street = address?["streetNameAndNumber"];
                            // municipality and localName fall back to each other, so when only one
                            // exists, both positions hold it.
                            var municipality = address?["municipality"] ?? address?["localName"];
                            var localName = address?["localName"] ?? address?["municipality"];
                            var countrySubdivisionName = address?["countrySubdivisionName"];
                            var country = address?["country"];
                            var postalCode = address?["postalCode"];
                            var extendedPostalCode = address?["extendedPostalCode"];
                            // extendedPostalCode, when present, replaces postalCode.
                            if (extendedPostalCode != null)
                            {
                                postalCode = extendedPostalCode;
                            }
                            // Null parts interpolate as empty text, which leaves adjacent commas
                            // in the joined address.
                            tLst1.Add(new JsonObject{
                                ["tId"] = -100,
                                ["vLst"] = new JsonArray(new JsonObject{["v"]=$"{street},{municipality},{localName},{countrySubdivisionName},{country},{postalCode}",
                                                                         ["t"] = ts
                                                                        })
                            });

                        }

                    }

                }

            }

            // The appended entries live inside json's own tLst arrays, so serializing the root
            // includes them.
            var jsonStr = json.ToJsonString();
            return jsonStr;
        }
    }
}
