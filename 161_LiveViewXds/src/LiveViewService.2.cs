/*
 * Serves LiveView requests that arrive on a connection. Each handler awaits an @as call for data,
 * then either answers the sender directly (SendResponse, the indoor and metadata responses) or
 * broadcasts. A broadcast builds a one-element PartMessage array whose "notify" action holds a
 * script call with single-quoted arguments. It first forwards the original message in notify mode
 * through LiveViewNotificationRequest to each connected entry in bg, then hands the PartMessage
 * JSON to LandanixServerProcessRequest. LiveViewInactiveRequest refreshes a session's
 * LastActivity, and IdleSessionController closes sessions idle too long; further helpers escape
 * script arguments, hash APK signing certificates, search byte patterns, copy view settings and
 * read user ids from claims.
 */
using LiveView.Xds.Models;
using LiveView.Xds.Models.FunctionParameter;
using log4net;
using Microsoft.CSharp.RuntimeBinder;
using Dratavo.Comm;
using Dratavo.HelpDesk.Framework.Common;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.HelpDesk.Framework.Security.Models.AccessControl;
using Dratavo.HelpDesk.Framework.Security.Models.Enums;
using Dratavo.Utilities;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Compression;
using System.Security.Claims;
using Landanix.Contracts;
using ILiveViewService = LiveView.Xds.Models.ILiveViewService;
using static LiveView.Xds.Controllers.LiveViewController;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace LiveView.Xds
{
    internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView.ILiveViewIndoorService {

        /// <summary>
        /// Answers an indoor request with whatever GetIndoorAssetsAsync returns, passed unchanged
        /// to SendLiveviewIndoorResponse; no session or server check is made here, unlike the
        /// subscribe and unsubscribe handlers.
        /// </summary>
        private async Task LiveviewIndoorRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: indoor CALL: {message.FunctionType}");
            var result = await @as.GetIndoorAssetsAsync(message).ConfigureAwait(false);
            message.SendLiveviewIndoorResponse(result);
        }

        /// <summary>
        /// Asks the server registered under this connection's id to subscribe to indoor assets, and
        /// replies with an OK or FAILED status code, as an int, inside function_params.
        /// </summary>
        private async Task LiveviewIndoorSubScribeRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: indoor CALL: {message.FunctionType}");
            // The connection id doubles as the server key; null means no entry, so the sender gets
            // an inactive response and nothing is subscribed.
            var landanixServer = TryGetLandanixServer(message.Connection);
            if (landanixServer is null)
            {
                ai.Error($"{message.Connection}: liveview service error: No active session");
                message.SendInactiveResponse();
                return;
            }
            // A false result is not an error path: it still produces a normal indoor response,
            // only carrying the FAILED status code.
            var accepted = await landanixServer.SubscribeIndoorAssetsAsync().ConfigureAwait(false);
            var result = new {
                function_params = new {
                    status = (int)(accepted ? StatusCode.OK : StatusCode.FAILED)
                }
            };
            message.SendLiveviewIndoorResponse(result);
        }

        /// <summary>
        /// Mirror of the subscribe handler: same lookup, same inactive reply when no server is
        /// found, and the same OK/FAILED status shape for the unsubscribe result.
        /// </summary>
        private async Task LiveviewIndoorUnSubScribeRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: indoor CALL: {message.FunctionType}");
            var landanixServer = TryGetLandanixServer(message.Connection);
            if (landanixServer is null)
            {
                ai.Error($"{message.Connection}: liveview service error: No active session");
                message.SendInactiveResponse();
                return;
            }
            var accepted = await landanixServer.UnSubscribeIndoorAssetsAsync().ConfigureAwait(false);
            var result = new
            {
                function_params = new
                {
                    status = (int)(accepted ? StatusCode.OK : StatusCode.FAILED)
                }
            };
            message.SendLiveviewIndoorResponse(result);
        }

        /// <summary>
        /// Used both for explicit inactivity pings and as the fallback when a handler gets null
        /// data. With no session, or a null one, the sender gets an inactive response; with a live
        /// session nothing is sent and only the activity time moves, so a handler falling back here
        /// gives its sender no reply. The method is synchronous and returns an already completed
        /// task.
        /// </summary>
        private Task LiveViewInactiveRequest(LiveViewMessage message)
        {
            if(!ar.TryGetValue(message.Connection, out var session) || session is null)
            {                
                ai.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
            else
            {
                // IdleSessionController compares against this timestamp, so each call keeps the
                // session alive for another 360 seconds.
                session.LastActivity = DateTime.Now;
            }
            return Task.CompletedTask;
        }        

        /// <summary>
        /// One pass closes each session whose last activity is more than 360 seconds old, then
        /// schedules the next pass 660 seconds later on the thread pool, so the check repeats for
        /// the life of the process. Every extra call starts a further independent loop, so it
        /// should be started once. A close that throws is caught and the pass goes on with the
        /// remaining sessions.
        /// </summary>
        private void IdleSessionController()
        {
            var sessions = ar.GetAll();

            foreach (var session in sessions) {
                // Example: LastActivity at 10:00:00 gives an expiry of 10:06:00; a pass at
                // 10:06:01 closes the session, a pass at 10:05:59 leaves it. Local time from
                // DateTime.Now is used on both sides.
                var idleExpTime = session.LastActivity + TimeSpan.FromSeconds(360);
                if (DateTime.Now > idleExpTime) {
                    ai.Error($"{session.WebSocket}: LiveView session closed due to idle timeout");
                    try
                    {
                        CloseConnection(session.WebSocket);
                    }
                    catch (Exception e)
                    {
                        ai.Error(e);
                    }
                }
            }

            // The task is not awaited, so this method returns at once; 660000 ms is 11 minutes, so
            // a session can stay open up to about 17 minutes after its last activity before a pass
            // closes it.
            Task.Run(async () => {
                await Task.Delay(660000);
                IdleSessionController();
            });
        }

        /// <summary>
        /// Direct-reply form: the result of ApplyDynamicFilterAsync goes straight back to the
        /// sender through SendResponse with no broadcast. The direct clear, apply-search and
        /// clear-search handlers make the very same call, so any difference between them comes only
        /// from the message content.
        /// </summary>
        private async Task LiveviewFilterApplyRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            var _result = await @as.ApplyDynamicFilterAsync(message).ConfigureAwait(false);
            message.SendResponse(_result);
        }

        private async Task LiveviewFilterClearRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            var _result = await @as.ApplyDynamicFilterAsync(message).ConfigureAwait(false);
            message.SendResponse(_result);
        }

        /// <summary>
        /// Returns the active-state result to the sender only; LiveViewMapLayerActiveStateRequest
        /// is the variant that broadcasts it as a layerListing_function script.
        /// </summary>
        private async Task LiveviewMapLayerActiveStateRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            var _result = await @as.GetMapLayerActiveStateAsync(message).ConfigureAwait(false);
            message.SendResponse(_result);
        }

        private async Task LiveviewMapLayerActiveStateUpdateRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            await @as.UpdateMapLayerActiveStateAsync(message).ConfigureAwait(false);
            // The disable API text from XDSStrings is the base; for Enable the function name
            // inside it is swapped, so both actions share one argument layout. Any other action
            // value keeps the disable form.
            var apiName = message.LayerAction == MapLayerActiveStateActionType.Enable ?
                XDSStrings.LiveviewLayerActiveStateApi.Replace("lm_lvDisableLayer", "lm_lvEnableLayer") :
                XDSStrings.LiveviewLayerActiveStateApi;
            var request = new PartMessage[] {
                new()
                {
                    message_destination = $"{message.TopicList}/*",
                    action = new PartMessage.Action()
                    {
                        action_displayed = "notify",
                        javascript = $"{apiName} '{EscapeScriptArgument(message.LayerAction.Value)}', '{EscapeScriptArgument(message.LayerId)}', '{EscapeScriptArgument(message.MCId)}'",
                    }
                }
            }.ToJson();
            // The original message is forwarded in notify mode before the script message is handed
            // over, and with sendResponse false the sender gets no OK or inactive reply from this
            // step.
            LiveViewNotificationRequest(message, false);
            LandanixServerProcessRequest(request);
        }

        /// <summary>
        /// Fetches the layer's details to confirm the lookup succeeds, then broadcasts an
        /// lm_lvUpdateLayer script built from the layer data carried in the message itself, not
        /// from the fetched details.
        /// </summary>
        private async Task LiveviewMapLayerUpdateRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            var response = await @as.GetMapLayerDetailsAsync(message).ConfigureAwait(false);
            // A null response, or one equal to the FAILED status code, ends the request with a
            // failed reply and no broadcast.
            if (response is null || response == (int)StatusCode.FAILED)
            {
                ai.Error($"{message.Connection}: GET_MAP_LAYER_DETAILS failed");
                message.SendFailedResponse();
                return;
            }

            // The PDL value is escaped like the other arguments so that quotes or backslashes
            // inside it cannot end its single-quoted argument early.
            var sanitizedPDLValue = EscapeScriptArgument(message.LayerData.Pdl);

            string escapedPolyConfig = "";

            // PolyConfig is Base64-encoded rather than escaped, so any text, quotes and line
            // breaks included, travels as a plain token; for example "ab" becomes "YWI=". An empty
            // PolyConfig stays empty.
            if (message.LayerData.PolyConfig != "")
            {
                escapedPolyConfig = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(message.LayerData.PolyConfig));
            }

            var message_destination_string = $"{message.TopicList}/*";
            // Twelve arguments in fixed order: platform id, version, layer id, active, PDL,
            // search, filter, removable, type, order, icon, polygon config. Nothing names them, so
            // moving one changes which value lands in which parameter of the script call.
            var javascriptString = $"lm_lvUpdateLayer '{EscapeScriptArgument(message.LayerData.Platformid)}', '{EscapeScriptArgument(message.LayerData.Version)}', '{EscapeScriptArgument(message.LayerId)}', '{EscapeScriptArgument(message.LayerData.LayerAttributes.Active)}', "
              + $"'{sanitizedPDLValue}', '{EscapeScriptArgument(message.LayerData.LayerAttributes.Search)}', '{EscapeScriptArgument(message.LayerData.LayerAttributes.Filter)}', '{EscapeScriptArgument(message.LayerData.LayerAttributes.Removable)}', "
              + $"'{EscapeScriptArgument(message.LayerData.Type)}', '{EscapeScriptArgument(message.LayerData.Order)}', '{EscapeScriptArgument(message.LayerData.Icon)}', '{escapedPolyConfig}'";
            var request = new PartMessage[] {
                new()
                {
                    message_destination = message_destination_string,
                    action = new PartMessage.Action()
                    {
                        action_displayed = "notify",
                        javascript = javascriptString
                    }
                }
            }.ToJson();
            LiveViewNotificationRequest(message, false);
            LandanixServerProcessRequest(request);
        }

        /// <summary>
        /// Deletes the layer first and only then checks for a live session; a failed delete gets a
        /// failed reply, a missing session an inactive one, and neither case broadcasts anything.
        /// LiveViewMapLayerDelete is the twin that answers a missing session with a failed reply
        /// instead.
        /// </summary>
        private async Task LiveviewMapLayerDeleteRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            var isLayerDelete = await @as.DeleteMapLayerAsync(message).ConfigureAwait(false);
            if (!isLayerDelete)
            {
                message.SendFailedResponse();
                return;
            }

            // This check runs after the delete, so the delete has already been applied when this
            // branch sends its inactive response.
            if (!ar.TryGetValue(message.Connection, out var session) || session is null)
            {
                ai.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
                return;
            }
            var request = new PartMessage[] {
                new()
                {
                    message_destination = $"{message.TopicList}/*",
                    action = new PartMessage.Action()
                    {
                        action_displayed = "notify",
                        javascript = $"lm_lvDeleteLayer '{EscapeScriptArgument(message.LayerId)}'"
                    }
                }
            }.ToJson();
            LiveViewNotificationRequest(message, false);
            LandanixServerProcessRequest(request);
        }

        /// <summary>
        /// Unlike most handlers here, this one does not broadcast: it returns the recolor script
        /// and its destination to the sender inside function_params with an OK status, and awaits
        /// the send.
        /// </summary>
        private async Task LiveviewRecolorSaveStateRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            var requestResult = await @as.GetSaveStateAsync(message).ConfigureAwait(false);

            if (requestResult is null)
            {
                ai.Error($"{message.Connection}: GET_SAVE_STATE failed");
                await message.SendFailedResponse().ConfigureAwait(false);
                return;
            }

            var result = new
            {
                function_params = new
                {
                    status = (int)StatusCode.OK,

                    message_destination = $"{message.TopicList}/{requestResult.Mcid}",
                    javascript = $"lm_lvRecolorDevice '{requestResult.Platformid}', '{requestResult.Version}', '{requestResult.OrgId}', '{requestResult.Mcid}', '{requestResult.BaseColor}'",
                }
            };
            await message.SendLiveviewResponse(result).ConfigureAwait(false);
        }

        /// <summary>
        /// Saves the new recolor state, then broadcasts lm_lvUpdateRecolorSaveState using the
        /// values carried in the request, RecolorData and MCId, rather than reading the saved state
        /// back.
        /// </summary>
        private async Task LiveviewRecolorSaveStateUpdateRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            await @as.UpdateSaveStateAsync(message).ConfigureAwait(false);
            var request = new PartMessage[] {
                new()
                {
                    message_destination = $"{message.TopicList}/*",
                    action = new PartMessage.Action()
                    {
                        action_displayed = "notify",
                        javascript = $"lm_lvUpdateRecolorSaveState '{EscapeScriptArgument(message.RecolorData.Platformid)}', '{EscapeScriptArgument(message.RecolorData.Version)}', '{EscapeScriptArgument(message.RecolorData.OrgId)}', '{EscapeScriptArgument(message.MCId)}', '{EscapeScriptArgument(message.RecolorData.BaseColor)}'",
                    }
                }
            }.ToJson();
            LiveViewNotificationRequest(message, false);
            LandanixServerProcessRequest(request);
        }

        /// <summary>
        /// Direct reply with the SetDefaultViewAsync result; LiveViewSetInterfaceTimeout makes the
        /// same call but broadcasts an lm_getLayerDefaults script instead.
        /// </summary>
        private async Task LiveviewSetDefaultViewRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            var _result = await @as.SetDefaultViewAsync(message).ConfigureAwait(false);
            message.SendResponse(_result);
        }

        /// <summary>
        /// Direct-reply pair of LiveViewGetOrgMetaData: the result goes to SendResponse with no
        /// null check, while the other form sends an inactive response on null.
        /// </summary>
        private async Task LiveviewGetOrgMetaDataRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            var _result = await @as.GetOrgDetailsAsync(message).ConfigureAwait(false);
            message.SendResponse(_result);
        }

        /// <summary>
        /// Layer details are passed through as they come here, while LiveViewGetLayerMetaData wraps
        /// a non-null result in a metadata response.
        /// </summary>
        private async Task LiveviewGetLayerMetaDataRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            var _result = await @as.GetLayerDetailsAsync(message).ConfigureAwait(false);
            message.SendResponse(_result);
        }

        /// <summary>
        /// Layer geo point data is returned unchanged; LiveViewGetLayerGeoPoints is the form that
        /// sends it as a data points response.
        /// </summary>
        private async Task LiveviewGetLayerGeoPointsRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            var _result = await @as.GetLayerDataAsync(message).ConfigureAwait(false);
            message.SendResponse(_result);
        }

        /// <summary>
        /// Returns the raw count result; LiveViewGetLayerGeoPointsStatus reshapes the same call
        /// into layerId, pointsReturned and pointsMatched.
        /// </summary>
        private async Task LiveviewGetLayerGeoPointsStatusRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            var _result = await @as.GetLayerDetailsCountAsync(message).ConfigureAwait(false);
            message.SendResponse(_result);
        }

        /// <summary>
        /// Returns the SetLayerActiveStateAsync result directly; LiveViewMarkLayerStatusRequest
        /// broadcasts the same result as an lm_uiUpdateGroupsLayer script.
        /// </summary>
        private async Task LiveviewSetLayerStatusRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            var _result = await @as.SetLayerActiveStateAsync(message).ConfigureAwait(false);
            message.SendResponse(_result);
        }

        /// <summary>
        /// Search uses the same filter call as the filter handlers; the search value and dynamic
        /// filter travel inside the message.
        /// </summary>
        private async Task LiveviewApplySearchRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            var _result = await @as.ApplyDynamicFilterAsync(message).ConfigureAwait(false);
            message.SendResponse(_result);
        }

        private async Task LiveviewClearSearchRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            var _result = await @as.ApplyDynamicFilterAsync(message).ConfigureAwait(false);
            message.SendResponse(_result);
        }

        /// <summary>
        /// Device details from GetDevicesAsync go straight back to the sender.
        /// </summary>
        private async Task LiveviewGetDeviceDetailsRequestAsync(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            var _result = await @as.GetDevicesAsync(message).ConfigureAwait(false);
            message.SendResponse(_result);
        }

        /// <summary>
        /// Device status counts from GetDevicesCountAsync go straight back to the sender.
        /// </summary>
        private async Task LiveviewGetDeviceStatusCountRequestAsync(LiveViewMessage message)
            {
            ai.Info($"{message.Connection}: CALL: {message.FunctionType}");
            var _result = await @as.GetDevicesCountAsync(message).ConfigureAwait(false);
            message.SendResponse(_result);
        }

        /// <summary>
        /// Re-reads the layer's stored details and broadcasts them as an lm_lvUpdateLayer script,
        /// after first running the whole filter-apply broadcast for the same message. When no
        /// details come back the request falls to LiveViewInactiveRequest, which replies only if
        /// the session is gone.
        /// </summary>
        private async Task LiveViewUpdateLayerRequest(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: UPDATE_LAYERS request");
            var layerData = await @as.GetMapLayerDetailsAsync(message).ConfigureAwait(false);
            if(layerData is not null)
            {
                var sanitizedPDLValue = EscapeScriptArgument(layerData.Pdl);
                // A null PolyConfig is treated as empty, so the Base64 step and the final argument
                // both work on a string.
                var polyConfig = layerData.PolyConfig ?? "";

                if (!string.IsNullOrEmpty(polyConfig))
                {
                    polyConfig = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(polyConfig));
                }

                // Backslashes are doubled before quotes are escaped, the same order
                // EscapeScriptArgument uses; an empty config simply gives ''.
                var escapedPolyConfig = polyConfig
                    .Replace("\\", "\\\\")
                    .Replace("'", "\\'");

                var request = new PartMessage[] {
                    new()
                    {
                        message_destination = $"{message.TopicList}/*",
                        action = new PartMessage.Action()
                        {
                            action_displayed = "notify",
                            javascript = $"lm_lvUpdateLayer '{EscapeScriptArgument(layerData.Platformid)}', '{EscapeScriptArgument(layerData.Version)}', '{EscapeScriptArgument(message.LayerId)}', '{EscapeScriptArgument(layerData.Active)}', "
                              + $"'{sanitizedPDLValue}', '{EscapeScriptArgument(layerData.LayerAttributes.Search)}', '{EscapeScriptArgument(layerData.LayerAttributes.Filter)}', '{EscapeScriptArgument(layerData.LayerAttributes.Removable)}', "
                              + $"'{EscapeScriptArgument(layerData.Type)}', '{EscapeScriptArgument(layerData.Order)}', '{EscapeScriptArgument(layerData.Icon)}', '{escapedPolyConfig}'"
                        }
                    }
                }.ToJson();
                await LiveViewFilterApplyRequest(message).ConfigureAwait(false);
                LiveViewNotificationRequest(message, false);
                LandanixServerProcessRequest(request);
            }
            else
            {
                LiveViewInactiveRequest(message);
            }
        }

        /// <summary>
        /// Broadcasts an lm_getGeoPoints script for one layer using its stored details, addressed
        /// to a per-layer path; for example TopicList "MAP" and layer 7 give "MAP/LayerId:7".
        /// </summary>
        private async Task LiveViewGeoPointsRequest(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: GET_GEOPOINTS request");
            var layerData = await @as.GetMapLayerDetailsAsync(message).ConfigureAwait(false);
            if (layerData is not null)
            {
                var request = new PartMessage[] {
                    new()
                    {
                        message_destination = $"{message.TopicList}/LayerId:{message.LayerId}",
                        action = new PartMessage.Action()
                        {
                            action_displayed = "notify",
                            javascript = $"lm_getGeoPoints '{EscapeScriptArgument(layerData.Platformid)}', '{EscapeScriptArgument(layerData.Version)}', '{EscapeScriptArgument(message.LayerId)}', '{EscapeScriptArgument(layerData.Active)}', '{EscapeScriptArgument(layerData.Pdl)}'"
                        }
                    }
                }.ToJson();
                LiveViewNotificationRequest(message, false);
                LandanixServerProcessRequest(request);
            }
            else
            {
                LiveViewInactiveRequest(message);
            }
        }

        private async Task LiveViewGeoPointsDataRequest(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: GET_GEOPOINTS_DATA request");
            var layerData = await @as.GetMapLayerDetailsAsync(message).ConfigureAwait(false);
            if (layerData is not null)
            {
                var request = new PartMessage[] {
                    new()
                    {
                        message_destination = $"{message.TopicList}/*",
                        action = new PartMessage.Action()
                        {
                            action_displayed = "notify",
                            javascript = $"lm_getGeoPointsData '{EscapeScriptArgument(layerData.Platformid)}', '{EscapeScriptArgument(layerData.Version)}', '{EscapeScriptArgument(message.LayerId)}', '{EscapeScriptArgument(layerData.Active)}', '{EscapeScriptArgument(layerData.Pdl)}'"
                        }
                    }
                }.ToJson();
                LiveViewNotificationRequest(message, false);
                LandanixServerProcessRequest(request);
            }
            else
            {
                LiveViewInactiveRequest(message);
            }
        }
        /// <summary>
        /// Count requests are answered by SendDeviceFilterResults, which broadcasts rather than
        /// replying to the sender directly.
        /// </summary>
        private async Task LiveViewGeoPointsDataCountRequest(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: GET_GEOPOINTS_DATA_COUNT request");
            await SendDeviceFilterResults(message).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the saved recolor state and broadcasts lm_lvRecolorDevice with escaped values to
        /// the device path TopicList/Mcid; with no saved state it falls back to
        /// LiveViewInactiveRequest.
        /// </summary>
        private async Task LiveViewRecolorSaveStateRequest(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: RECOLOR_SAVE_STATE request");
            var layerData = await @as.GetSaveStateAsync(message).ConfigureAwait(false);
            if (layerData is not null)
            { 
            var request = new PartMessage[] {
                new()
                {
                    message_destination = $"{message.TopicList}/{layerData.Mcid}",
                    action = new PartMessage.Action()
                    {
                        action_displayed = "notify",
                        javascript = $"lm_lvRecolorDevice '{EscapeScriptArgument(layerData.Platformid)}', '{EscapeScriptArgument(layerData.Version)}', '{EscapeScriptArgument(layerData.OrgId)}', '{EscapeScriptArgument(layerData.Mcid)}', '{EscapeScriptArgument(layerData.BaseColor)}'"
                    }
                }
            }.ToJson();
            LiveViewNotificationRequest(message, false);
            LandanixServerProcessRequest(request);
        }
            else
            {
                LiveViewInactiveRequest(message);
            }
}

        private async Task LiveViewRecolorSaveStateUpdate(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: UPDATE_RECOLOR_SAVE_STATE request");
            var layerData = await @as.GetSaveStateAsync(message).ConfigureAwait(false);
            if (layerData is not null)
            {
                var request = new PartMessage[] {
                    new()
                    {
                        message_destination = $"{message.TopicList}/*",
                        action = new PartMessage.Action()
                        {
                            action_displayed = "notify",
                            javascript = $"lm_lvUpdateRecolorSaveState '{layerData.Platformid}', '{layerData.Version}', '{layerData.OrgId}', '{layerData.Mcid}', '{layerData.BaseColor}'"
                        }
                    }
                }.ToJson();
                LiveViewNotificationRequest(message, false);
                LandanixServerProcessRequest(request);
            }
            else
            {
                LiveViewInactiveRequest(message);
            }
        }

        /// <summary>
        /// Applies the dynamic filter and broadcasts lm_getDynamicLayerInfo with 'False' in both
        /// search slots and 'True', 'True' as trailing flags. A C# bool inside an interpolated
        /// string renders as "True" or "False", so the script receives those capitalised words.
        /// </summary>
        private async Task LiveViewFilterApplyRequest(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: FILTER_APPLY request");
            var layerData = await @as.ApplyDynamicFilterAsync(message).ConfigureAwait(false);
            if (layerData is not null)
            {
                var interfaceUrl = $"{message.TopicList}";
                if (message.TopicList.Equals("AGENT_INTERFACE"))
                {
                    interfaceUrl = $"{message.TopicList}/Operator/{message.DevUUID}/{message.SessionId}"; 
                }
                var request = new PartMessage[] {
                    new()
                    {
                        message_destination = $"{interfaceUrl}",
                        action = new PartMessage.Action()
                        {
                            action_displayed = "notify",
                            javascript = $"lm_getDynamicLayerInfo '{layerData.Platformid}', '{layerData.Version}', '{false}', '{false}', "
                              + $"'{layerData.Filter}', '{true}', '{true}'"
                        }
                    }
                }.ToJson();
                LiveViewNotificationRequest(message, false);
                LandanixServerProcessRequest(request);
            }
            else
            {
                LiveViewInactiveRequest(message);
            }
        }

        /// <summary>
        /// Same as the apply form except that both trailing flags are 'False'; the filter call is
        /// identical, so the script call differs from the apply form only in these flags.
        /// </summary>
        private async Task LiveViewFilterClearRequest(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: FILTER_CLEAR request");
            var layerData = await @as.ApplyDynamicFilterAsync(message);
            if (layerData is not null)
            {
                
                var interfaceUrl = $"{message.TopicList}";
                if (message.TopicList.Equals("AGENT_INTERFACE"))
                {
                    interfaceUrl = $"{message.TopicList}/Operator/{message.DevUUID}/{message.SessionId}";
                }
                var request = new PartMessage[] {
                    new()
                    {
                        message_destination = $"{interfaceUrl}",
                        action = new PartMessage.Action()
                        {
                            action_displayed = "notify",
                            javascript = $"lm_getDynamicLayerInfo '{layerData.Platformid}', '{layerData.Version}', '{false}', '{false}', "
                              + $"'{layerData.Filter}', '{false}', '{false}'"
                        }
                    }
                }.ToJson();
            LiveViewNotificationRequest(message, false);
            LandanixServerProcessRequest(request);
            }
            else
            {
                LiveViewInactiveRequest(message);
            }
        }

        /// <summary>
        /// Broadcasts the layer's active state as a layerListing_function script to
        /// TopicList/LayerId:&lt;id&gt;.
        /// </summary>
        private async Task LiveViewMapLayerActiveStateRequest(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: MAP_LAYER_ACTIVE_STATE request");
            var resultData = await @as.GetMapLayerActiveStateAsync(message).ConfigureAwait(false);
            var layerState = "";
            // Only the three known states map to text; any other value leaves layerState empty and
            // '' is sent in its place.
            switch (resultData.State)
            {
                case MapLayerActiveStateResult.Enabled:
                    layerState = "Enabled";
                    break;
                case MapLayerActiveStateResult.Disabled:
                    layerState = "Disabled";
                    break;
                case MapLayerActiveStateResult.MultiState:
                    layerState = "MultiState";
                    break;
            }
            var request = new PartMessage[] {
                new()
                {
                    // The destination uses the LayerId from the result, not the one from the
                    // message.
                    message_destination = $"{message.TopicList}/LayerId:{resultData.LayerId}",
                    action = new PartMessage.Action()
                    {
                        action_displayed = "notify",
                        javascript = $"layerListing_function '{EscapeScriptArgument(resultData.LayerId)}', '{EscapeScriptArgument(resultData.OrgId)}', '{EscapeScriptArgument(resultData.Pdl)}', '{layerState}', '{EscapeScriptArgument(resultData.DynamicFilter)}', '{EscapeScriptArgument(resultData.DynamicFilter)}','{EscapeScriptArgument(resultData.TopicList)}', '{EscapeScriptArgument(resultData.Platformid)}', '{EscapeScriptArgument(resultData.Version)}'"
                    }
                }
            }.ToJson();
            LiveViewNotificationRequest(message, false);
            LandanixServerProcessRequest(request);
        }

        /// <summary>
        /// Twin of LiveviewMapLayerActiveStateUpdateRequestAsync with the same enable/disable name
        /// swap, but LayerAction goes through EscapeScriptArgument without .Value, so an empty
        /// action becomes '' and selects the disable form instead of throwing.
        /// </summary>
        private async Task LiveViewMapLayerActiveStateUpdate(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: UPDATE_MAP_LAYER_ACTIVE_STATE request");
            await @as.UpdateMapLayerActiveStateAsync(message).ConfigureAwait(false);
            var apiName = message.LayerAction == MapLayerActiveStateActionType.Enable ?
                XDSStrings.LiveviewLayerActiveStateApi.Replace("lm_lvDisableLayer", "lm_lvEnableLayer") :
                XDSStrings.LiveviewLayerActiveStateApi;
            var request = new PartMessage[] {
                new()
                {
                    message_destination = $"{message.TopicList}/*",
                    action = new PartMessage.Action()
                    {
                        action_displayed = "notify",
                        javascript = $"{apiName} '{EscapeScriptArgument(message.LayerAction)}', '{EscapeScriptArgument(message.LayerId)}', '{EscapeScriptArgument(message.MCId)}'"
                    }
                }
            }.ToJson();
            LiveViewNotificationRequest(message, false);
            LandanixServerProcessRequest(request);
        }

        /// <summary>
        /// Applies the layer active state and broadcasts lm_uiUpdateGroupsLayer to TopicList with
        /// no suffix.
        /// </summary>
        private async Task LiveViewMarkLayerStatusRequest(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: MARK_LAYER_STATUS request");
            var resultData = await @as.SetLayerActiveStateAsync(message).ConfigureAwait(false);
            var layerState = "";
            // "Enabled" appends the client ids as further quoted arguments; "Disabled" or any
            // other status sends only the status argument.
            switch (resultData.LayerStatus)
            {
                case "Enabled":
                    // This verbatim interpolated string spans two source lines, so its line break
                    // and leading spaces become part of the script. Example: ClientIds a and b
                    // give "lm_uiUpdateGroupsLayer 'Enabled'," then a newline, the indentation and
                    // "'a', 'b'"; an empty ClientIds list gives a single '' argument.
                    layerState = @$",
                '{string.Join("', '", resultData.ClientIds)}'";
                    break;
                case "Disabled":
                    layerState = @"";
                    break;
            }

            var request = new PartMessage[] {
                new()
                {
                    message_destination = $"{message.TopicList}",
                    action = new PartMessage.Action()
                    {
                        action_displayed = "notify",
                        javascript = $"lm_uiUpdateGroupsLayer '{resultData.LayerStatus}'{layerState}"
                    }
                }
            }.ToJson();
            LiveViewNotificationRequest(message, false);
            LandanixServerProcessRequest(request);
        }

        /// <summary>
        /// Broadcasts lm_getDynamicLayerInfo with the escaped search value and dynamic filter from
        /// the message and trailing 'True', 'True'; the destination follows the same
        /// AGENT_INTERFACE rule as filter apply.
        /// </summary>
        private async Task LiveViewApplySearchRequest(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: APPLY_SEARCH request");

            var layerData = await @as.ApplyDynamicFilterAsync(message).ConfigureAwait(false);
            if (layerData is not null)
            {
                var interfaceUrl = $"{message.TopicList}";
                if (message.TopicList.Equals("AGENT_INTERFACE"))
                {
                    interfaceUrl = $"{message.TopicList}/Operator/{message.DevUUID}/{message.SessionId}";
                }
                var request = new PartMessage[] {
                    new()
                    {
                        message_destination = $"{interfaceUrl}",
                        action = new PartMessage.Action()
                        {
                            action_displayed = "notify",
                            javascript = $"lm_getDynamicLayerInfo '{layerData.Platformid}', '{layerData.Version}', '{EscapeScriptArgument(message.SearchValue)}', '{EscapeScriptArgument(message.DynamicFilter)}', "
                              + $"'{layerData.Filter}', '{true}', '{true}'"
                        }
                    }
                }.ToJson();
                LiveViewNotificationRequest(message, false);
                LandanixServerProcessRequest(request);
            }
            else
            {
                LiveViewInactiveRequest(message);
            }
        }

        /// <summary>
        /// Identical to the apply-search form except for the last flag, 'False' instead of 'True'.
        /// </summary>
        private async Task LiveViewClearSearchRequest(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: CLEAR_SEARCH request");
            var layerData = await @as.ApplyDynamicFilterAsync(message).ConfigureAwait(false);
            if (layerData is not null)
            {
                var interfaceUrl = $"{message.TopicList}";
                if (message.TopicList.Equals("AGENT_INTERFACE"))
                {
                    interfaceUrl = $"{message.TopicList}/Operator/{message.DevUUID}/{message.SessionId}";
                }
                var request = new PartMessage[] {
                    new()
                    {
                        message_destination = $"{interfaceUrl}",
                        action = new PartMessage.Action()
                        {
                            action_displayed = "notify",
                            javascript = $"lm_getDynamicLayerInfo '{layerData.Platformid}', '{layerData.Version}', '{EscapeScriptArgument(message.SearchValue)}', '{EscapeScriptArgument(message.DynamicFilter)}', "
                              + $"'{layerData.Filter}', '{true}', '{false}'"
                        }
                    }
                }.ToJson();
                LiveViewNotificationRequest(message, false);
                LandanixServerProcessRequest(request);
            }
            else
            {
                LiveViewInactiveRequest(message);
            }
        }

        private async Task LiveViewBlink(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: BLINK request");
            var resultData = await @as.GetGroupColorActiveStateAsync(message).ConfigureAwait(false);
            var request = new PartMessage[] {
                new()
                {
                    message_destination = $"{message.TopicList}/*",
                    action = new PartMessage.Action()
                    {
                        action_displayed = "notify",
                        javascript = $"lm_lvRecolorDevice '{resultData.Platformid}', '{resultData.Version}', '{resultData.OrgId}', '{resultData.Mcid}', '{resultData.BaseColor}'"
                    }
                }
            }.ToJson();
            LiveViewNotificationRequest(message, false);
            LandanixServerProcessRequest(request);
        }

        /// <summary>
        /// Deletes the layer, then requires a live session; a failed delete and a missing session
        /// both end with a failed reply and no broadcast.
        /// </summary>
        private async Task LiveViewMapLayerDelete(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: DELETE_MAP_LAYER request");
            var resultData = await @as.DeleteMapLayerAsync(message).ConfigureAwait(false);
            if (!resultData)
            {
                message.SendFailedResponse();
                return;
            }
            if (!ar.TryGetValue(message.Connection, out var session) || session is null)
            {
                ai.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendFailedResponse();
                return;
            }
            var request = new PartMessage[] {
                new()
                {
                    message_destination = $"{message.TopicList}/*",
                    action = new PartMessage.Action()
                    {
                        action_displayed = "notify",
                        javascript = $"lm_lvDeleteLayer '{EscapeScriptArgument(message.LayerId)}'"
                    }
                }
            }.ToJson();
            LiveViewNotificationRequest(message, false);
            LandanixServerProcessRequest(request);
        }

        /// <summary>
        /// Applies the default view and broadcasts lm_getLayerDefaults to TopicList, falling back
        /// to LiveViewInactiveRequest when nothing comes back.
        /// </summary>
        private async Task LiveViewSetInterfaceTimeout(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: SET_INTERFACE_TIMEOUT request");
            var layerData = await @as.SetDefaultViewAsync(message).ConfigureAwait(false);

            if(layerData is not null)
            {
                // Ten arguments in fixed order; the last one, IsDynamic, is written without
                // surrounding quotes, unlike the nine before it.
                var request = new PartMessage[] {
                        new()
                        {
                            message_destination = $"{message.TopicList}",
                            action = new PartMessage.Action()
                            {
                                action_displayed = "notify",
                                javascript = $"lm_getLayerDefaults '{layerData.Platformid}', '{layerData.Version}', '{layerData.OrgId}', '{layerData.LayerId}',"
              + $"'{layerData.SnaptoRoad}', '{layerData.InactivityTimeout}', '{layerData.OfflineDevices}', '{layerData.Active}',  '{layerData.LayerName}', {layerData.IsDynamic}"
                            }
                        }
                    }.ToJson();
                LiveViewNotificationRequest(message, false);
                LandanixServerProcessRequest(request);
            }
            else
            {
                LiveViewInactiveRequest(message);
            }
            
        }

        /// <summary>
        /// Sends non-null org details as a map layer metadata response; null becomes an inactive
        /// response.
        /// </summary>
        private async Task LiveViewGetOrgMetaData(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: GET_ORG_METADATA request");
                var layerData = await @as.GetOrgDetailsAsync(message).ConfigureAwait(false);
                if (layerData is not null)
                {
                    message.SendMapLayerMetadataResponse(layerData);
                }
                else
                {
                    message.SendInactiveResponse();
                }
        }

        /// <summary>
        /// Same shape as the org form, for layer details: non-null goes out as metadata, null as an
        /// inactive response.
        /// </summary>
        private async Task LiveViewGetLayerMetaData(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: GET_LAYER_METADATA request");
            var result = await @as.GetLayerDetailsAsync(message).ConfigureAwait(false);
            if (result is not null)
            {
                message.SendMapLayerMetadataResponse(result);
            }
            else
            {
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Non-null layer data goes out as a data points response; null gets an inactive reply, not
        /// a failed one.
        /// </summary>
        private async Task LiveViewGetLayerGeoPoints(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: GET_LAYER_GEOPOINTS request");
            var response = await @as.GetLayerDataAsync(message).ConfigureAwait(false);
            if (response is not null)
            {
                message.SendMapLayerDataPointsResponse(response);
            }
            else
            {
                message.SendInactiveResponse();
            }
        }
        /// <summary>
        /// The count result is reshaped into layer_data with layerId, pointsReturned and
        /// pointsMatched, so the reply's field names differ from the result's CountReturned and
        /// CountMatch.
        /// </summary>
        private async Task LiveViewGetLayerGeoPointsStatus(LiveViewMessage message)
        {
            ai.Info($"{message.Connection}: GET_LAYER_GEOPOINTS_STATUS request");
            var result = await @as.GetLayerDetailsCountAsync(message).ConfigureAwait(false);
            if (result is not null)
            {
                var response = new
                {
                    layer_data = new
                    {
                        layerId = result.LayerId,
                        pointsReturned = result.CountReturned,
                        pointsMatched = result.CountMatch,
                    }
                };
                message.SendMapLayerMetadataResponse(response);
            }
            else
            {
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Broadcasts lm_getDeviceFilterCount with the count result to
        /// TopicList/LayerId:&lt;message layer id&gt;. The second argument is the result's LayerId
        /// and the last repeats the message's layer id, escaped.
        /// </summary>
        private async Task SendDeviceFilterResults(LiveViewMessage message)
        {
            var layerData = await @as.GetLayerDetailsCountAsync(message).ConfigureAwait(false);
            if (layerData is not null)
            {
                var request = new PartMessage[] {
                    new()
                    {
                        message_destination = $"{message.TopicList}/LayerId:{message.LayerId}",
                        action = new PartMessage.Action()
                        {
                            action_displayed = "notify",
                            javascript = $"lm_getDeviceFilterCount '{layerData.OrgId}', '{layerData.LayerId}', '{layerData.CountReturned}', '{layerData.LayerMatchedIds}', '{layerData.ClientIds}', '{EscapeScriptArgument(message.LayerId)}'"
                        }
                    }
                }.ToJson();
                LiveViewNotificationRequest(message, false);
                LandanixServerProcessRequest(request);
            }
            else
            {
                LiveViewInactiveRequest(message);
            }            
        }

        /// <summary>
        /// Registers a new session for the connection, with an empty string and false as its other
        /// two values, and returns its id.
        /// </summary>
        private int CreateSession(LiveViewMessage message)
        {
            // Adds a random non-negative int to the current tick count and folds the 64-bit sum
            // into an int through long.GetHashCode, so the id can be any int, negative ones
            // included.
            var sessionId = (DateTime.Now.Ticks + RandomNumberGenerator.GetInt32(0, int.MaxValue)).GetHashCode();
            ar.StoreSession(new LiveViewSession(message.Connection, sessionId, "", false));
            return sessionId;
        }

        /// <summary>
        /// Looks up the bg entry under the given id; callers here pass the connection id. Returns
        /// null when no entry exists.
        /// </summary>
        private ILiveViewLandanixService TryGetLandanixServer(int serverId)
        {
            var landanixServer = bg.TryGetValue(serverId, out var server) ? server : null;
            if (landanixServer is not null)
            {
                return landanixServer;
            }
            ai.Error($"TryGetLandanixServer(): failed to find LANDANIX server: {serverId}");
            return null;
        }

        /// <summary>
        /// Reads an APK held in memory, finds its signing block and returns the uppercase hex
        /// SHA-256 of the certificate read from it, or null when neither scheme id occurs. Throws
        /// when the block magic or its two size fields do not agree. The stream must be seekable
        /// and at least 1024 bytes long, with the end of central directory pattern inside its last
        /// 1024 bytes.
        /// </summary>
        private string GetApkSigningCertificateHash(MemoryStream apkStream)
        {
            // Only the last 1024 bytes are scanned, which bounds how far from the end of the file
            // the directory record can sit.
            apkStream.Seek(-1024L, SeekOrigin.End);
            var tail = new byte[1024];
            apkStream.Read(tail, 0, tail.Length);
            var endOfCentralDirectoryMagic = new byte[] { 80, 75, 5, 6 };
            // Index of the pattern inside the tail buffer, from 0 to 1020.
            var endOfCentralDirectoryIndex = FindPattern(tail, endOfCentralDirectoryMagic);
            // After the read the stream sits at the end, so moving back by 1024 minus the index
            // lands on the pattern's first byte; an index of 1002 moves back 22 bytes.
            apkStream.Seek(endOfCentralDirectoryIndex - 1024, SeekOrigin.Current);
            // The central directory offset field sits 16 bytes past the start of the ZIP end of
            // central directory record.
            apkStream.Seek(16L, SeekOrigin.Current);

            var centralDirectoryOffsetBytes = new byte[4];
            apkStream.Read(centralDirectoryOffsetBytes, 0, 4);
            // BitConverter uses the machine's byte order, while ZIP stores this value
            // little-endian, so the read matches on little-endian hosts.
            var centralDirectoryOffset = BitConverter.ToUInt32(centralDirectoryOffsetBytes);
            // The signing block ends right before the central directory and its last 16 bytes are
            // the magic text, so reading starts 16 bytes before the offset.
            apkStream.Seek(centralDirectoryOffset - 16u, SeekOrigin.Begin);

            var blockMagic = new byte[16];
            var expectedBlockMagic = System.Text.Encoding.Default.GetBytes("APK Sig Block 42");
            // The 16 bytes read are compared byte for byte with the encoded "APK Sig Block 42".
            apkStream.Read(blockMagic, 0, 16);
            if (!blockMagic.SequenceEqual(expectedBlockMagic))
            {
                throw new Exception("APK Signing Block Magic Word not found");
            }

            // After the 16-byte read the position equals the central directory offset; moving back
            // 24 reaches the 8-byte size field just before the magic.
            apkStream.Seek(-24L, SeekOrigin.Current);
            var trailingSizeBytes = new byte[8];
            apkStream.Read(trailingSizeBytes, 0, 8);
            // As the read below shows, the whole block is this size plus 8 bytes for the leading
            // size field; the cast to int assumes the size fits.
            var blockSize = (int)BitConverter.ToUInt64(trailingSizeBytes);
            // After reading the trailing size the position is offset minus 16; moving by 8 minus
            // blockSize reaches offset minus 8 minus blockSize, the leading size field. Example:
            // offset 5000 and size 300 put it at 4692.
            apkStream.Seek(-blockSize + 8, SeekOrigin.Current);

            var leadingSizeBytes = new byte[8];
            apkStream.Read(leadingSizeBytes, 0, 8);
            // Both copies of the size must match; a mismatch means the bytes found do not form a
            // consistent signing block.
            if ((int)BitConverter.ToUInt64(leadingSizeBytes) != blockSize)
            {
                throw new Exception("Signing block size fields have different values");
            }

            // Back to the block's first byte, so the copy below includes the leading size field.
            apkStream.Seek(-8L, SeekOrigin.Current);
            var blockStart = apkStream.Position;
            // The buffer covers the whole block; with size 300 that is 308 bytes, from 4692 up to
            // the central directory at 5000.
            var signingBlock = new byte[blockSize + 8];
            apkStream.Read(signingBlock, 0, blockSize + 8);

            var v2SchemeId = new byte[] { 26, 135, 9, 113 };
            var v3SchemeId = new byte[] { 192, 104, 83, 240 };
            // v3 is tried before v2, so an APK carrying both ids yields the certificate found
            // under the v3 id.
            var schemeIds = new[] { v3SchemeId, v2SchemeId };
            for (var scheme = 0; scheme < schemeIds.Length; scheme++)
            {
                // The search runs over the whole block buffer, and the first position where the id
                // occurs is used.
                var schemeIndex = FindPattern(signingBlock, schemeIds[scheme]);
                if (schemeIndex >= 0)
                {
                    // schemeIndex is relative to the buffer, so adding blockStart turns it back
                    // into a stream position; the fixed 16-byte step from there reaches the length
                    // read next.
                    apkStream.Seek(blockStart + schemeIndex + 16L, SeekOrigin.Begin);
                    var signedDataLengthBytes = new byte[4];
                    apkStream.Read(signedDataLengthBytes, 0, 4);
                    var signedDataLength = BitConverter.ToUInt32(signedDataLengthBytes);
                    // Skips the signed data plus 4 more bytes, landing on the certificate length.
                    apkStream.Seek(signedDataLength + 4u, SeekOrigin.Current);

                    var certificateLengthBytes = new byte[4];
                    apkStream.Read(certificateLengthBytes, 0, 4);
                    // The length is cast to int and used directly to size the certificate buffer.
                    var certificateLength = (int)BitConverter.ToUInt32(certificateLengthBytes);
                    var certificateBytes = new byte[certificateLength];
                    apkStream.Read(certificateBytes, 0, certificateLength);

                    var certificate = new X509Certificate2(certificateBytes);
                    var certificateHash = "";
                    using (var sha256 = SHA256.Create())
                    {
                        // BitConverter.ToString gives uppercase pairs joined by dashes, such as
                        // "0A-1B"; removing the dashes gives "0A1B", so a SHA-256 hash becomes 64
                        // hex characters.
                        certificateHash = BitConverter.ToString(sha256.ComputeHash(certificate.RawData)).Replace("-", string.Empty, StringComparison.OrdinalIgnoreCase);
                    }
                    return certificateHash;
                }
            }
            // Reached when neither scheme id occurs anywhere in the block.
            return null;
        }

        /// <summary>
        /// Prepares a value for placement between single quotes in the script strings built above:
        /// null gives empty text, backslashes are doubled and single quotes get a leading
        /// backslash.
        /// </summary>
        private static string EscapeScriptArgument(object value)
        {
            // Backslashes must be doubled before quotes are escaped, since the other order would
            // double the backslash just added. Example: it's becomes it\'s, a\b becomes a\\b, and
            // a null value or null ToString result becomes "".
            return value?.ToString()?.Replace("\\", "\\\\").Replace("'", "\\'") ?? string.Empty;
        }

        /// <summary>
        /// Returns the first index where pattern occurs in source, or -1. The first byte is
        /// compared first, then the rest from the last byte down to the second, and a match returns
        /// only when that loop reaches offset 1, so a pattern needs at least two bytes; every
        /// caller here passes four.
        /// </summary>
        private int FindPattern(byte[] source, byte[] pattern)
        {
            // For a 1024-byte source and a 4-byte pattern, starts 0 to 1020 are tried; a pattern
            // longer than the source tries none and gives -1.
            var lastStart = source.Length - pattern.Length + 1;
            for (var index = 0; index < lastStart; index++)
            {
                if (source[index] != pattern[0])
                {
                    continue;
                }
                for (var offset = pattern.Length - 1; offset >= 1; offset--)
                {
                    if (source[index + offset] != pattern[offset])
                    {
                        break;
                    }
                    // Reached only when every offset from the last down to 1 matched, offset 0
                    // having been checked before the inner loop.
                    if (offset == 1)
                    {
                        return index;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Serializes the message once and sends the same JSON to each connected entry.
        /// </summary>
        private void ProcessOnLandanixServers(LiveViewMessage message)
        {
            var payload = message.ToJson();
            ProcessOnLandanixServers((_, service) => service.Process(payload));
        }

        /// <summary>
        /// Runs the action for each bg entry that passes IsLandanixServerConnected, handing it the
        /// entry's key and service. An IOException from one entry is caught and the loop goes on
        /// with the next; any other exception leaves the loop and reaches the caller.
        /// </summary>
        private void ProcessOnLandanixServers(Action<int, ILiveViewLandanixService> process)
        {
            foreach (var landanixServer in bg)
            {
                try
                {
                    // Entries that fail this check are skipped with an error instead of being
                    // called.
                    if (IsLandanixServerConnected(landanixServer.Value))
                    {
                        process(landanixServer.Key, landanixServer.Value);
                    }
                    else
                    {
                        ai.Error($"LiveView service error: LANDANIX {landanixServer.Key} not connected");
                    }
                }
                catch (IOException e)
                {
                    ai.Error($"LiveView service error: LANDANIX {landanixServer.Key} error");
                    ai.Error(e);
                }
            }
        }

        /// <summary>
        /// Forwards the message to the connected entries in notify mode; every call in this file
        /// passes sendResponse false, so the sender gets no reply from here.
        /// </summary>
        private void LiveViewNotificationRequest(LiveViewMessage message, bool sendResponse = true)
        {
            // Mode is set before serializing so the forwarded JSON carries "notify"; the message
            // object keeps this mode afterwards.
            message.Mode = "notify";
            var payload = message.ToJson();
            LiveViewNotificationRequest(message, (_, service) => service.Process(payload), sendResponse);
        }

        /// <summary>
        /// Three outcomes: with no session, sendResponse decides whether an inactive reply is sent
        /// and nothing is forwarded; with a session whose IsSaved is false, its SessionId is copied
        /// onto the message, the action runs on each connected entry and sendResponse decides
        /// whether an OK reply follows; with IsSaved true nothing is forwarded or sent.
        /// </summary>
        private void LiveViewNotificationRequest(LiveViewMessage message, Action<int, ILiveViewLandanixService> process, bool sendResponse)
        {
            if (!ar.TryGetValue(message.Connection, out var session))
            {
                ai.Error($"{message.Connection}: LiveView service error: No active session");
                if (sendResponse)
                {
                    message.SendInactiveResponse();
                    return;
                }
            }
            else if (!session.IsSaved)
            {
                message.SessionId = session.SessionId;
                ProcessOnLandanixServers(process);
                if (sendResponse)
                {
                    message.SendOkResponse();
                }
            }
        }

        /// <summary>
        /// Only a ServiceChannelFactory.Proxy can count as connected; any other implementation
        /// gives false, as does a proxy whose Connection or DataLink is null.
        /// </summary>
        private bool IsLandanixServerConnected(ILiveViewLandanixService landanixServer)
        {
            if ((object)landanixServer is not Dratavo.MobiControl.DataTypes.ServiceChannelFactory.Proxy proxy)
            {
                return false;
            }
            return proxy.Connection?.DataLink?.IsConnected ?? false;
        }

        /// <summary>
        /// Parses the JSON into a message and copies its view fields onto target.
        /// </summary>
        private static void CopyViewSettings(LiveViewMessage target, string json)
        {
            var source = LiveViewMessage.FromJson(json);
            CopyViewSettings(target, source);
        }

        /// <summary>
        /// Copies fifteen view fields; everything else on target, such as Connection, SessionId and
        /// Mode, keeps its current value.
        /// </summary>
        private static void CopyViewSettings(LiveViewMessage target, LiveViewMessage source)
        {
            target.Filter = source.Filter;
            target.TopicList = source.TopicList;
            target.MCId = source.MCId;
            target.PlatformId = source.PlatformId;
            target.ViewId = source.ViewId;
            target.ViewName = source.ViewName;
            target.ViewVersion = source.ViewVersion;
            target.ViewType = source.ViewType;
            target.IconConfig = source.IconConfig;
            target.DefaultView = source.DefaultView;
            target.SnapToRoad = source.SnapToRoad;
            target.InactivityTimeout = source.InactivityTimeout;
            target.OfflineDevices = source.OfflineDevices;
            target.IsDynamic = source.IsDynamic;
            target.RolePermissions = source.RolePermissions;
        }

        /// <summary>
        /// Resolves the user for the message's connection and reads its UserId claim. Returns
        /// default(Guid) when there is no user or the claim is missing or empty; claim text that is
        /// not a Guid makes the Guid constructor throw FormatException.
        /// </summary>
        private static Guid GetUserId(LiveViewMessage message)
        {
            var user = GetUserByConnection(message.Connection);
            if (user is null)
            {
                return default;
            }
            // The identity is cast directly, so an identity that is not a ClaimsIdentity throws
            // InvalidCastException here.
            var identity = (ClaimsIdentity)user?.Identity;
            var userId = identity?.GetClaimValue("UserId", false);
            return string.IsNullOrEmpty(userId) ? default : new Guid(userId);
        }
    }
}
