/*
 * Declares the asynchronous operations of an NSwag-generated client for a remote HTTP API that
 * manages network devices, locations, SSIDs, RADIUS objects, users, alerts, anomaly analytics and
 * wireless and wired clients. Every operation returns a Task or Task<T> and is declared as a pair,
 * the second overload adding a trailing CancellationToken, so a caller that must be able to abort
 * a request has to use the longer form. Most entities are addressed by a long id and appear in
 * list, create, get, update and delete groups, with paged results returned as Paged* types and
 * unpaged ones as List<T>. Callers depend only on these signatures, so any change here has to be
 * mirrored by every implementing class.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial interface IExtremeServiceClient
    {
        /// <summary>
        /// The update returns the resulting XiqUserGroup, so a caller can refresh its copy from the
        /// result. The only read of user groups declared here is ListUserGroupsAsync, so reading
        /// one group's state before changing it means finding it in a page.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqUserGroup> UpdateUserGroupAsync(long id, XiqUpdateUserGroupRequest body);
        global::System.Threading.Tasks.Task<XiqUserGroup> UpdateUserGroupAsync(long id, XiqUpdateUserGroupRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The delete returns a bare Task, so the only outcome a caller sees is whether the task
        /// completes or faults; no status value comes back.
        /// </summary>
        global::System.Threading.Tasks.Task DeleteUserGroupAsync(long id);
        global::System.Threading.Tasks.Task DeleteUserGroupAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// GetUserProfileAsync, UpdateCoUserProfileAsync and DeleteCoUserProfileAsync take the same
        /// kind of long id, and the update returns the same XiqUserProfile type the get returns, so
        /// their results can be used interchangeably. Creation and paging go through
        /// CreateUserProfileAsync and ListUserProfilesAsync.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqUserProfile> GetUserProfileAsync(long id);
        global::System.Threading.Tasks.Task<XiqUserProfile> GetUserProfileAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The request type is XiqUpdateUserProfileRequest, not XiqUserProfile, so a profile read
        /// with GetUserProfileAsync cannot be sent back as is; its fields have to be copied into
        /// the request model.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqUserProfile> UpdateCoUserProfileAsync(long id, XiqUpdateUserProfileRequest body);
        global::System.Threading.Tasks.Task<XiqUserProfile> UpdateCoUserProfileAsync(long id, XiqUpdateUserProfileRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteCoUserProfileAsync(long id);
        global::System.Threading.Tasks.Task DeleteCoUserProfileAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The new value is passed as a raw string body with no request model around it, so no
        /// format rule for the value is expressed in the signature. Nothing is returned; the caller
        /// learns only whether the call completed or faulted.
        /// </summary>
        global::System.Threading.Tasks.Task ChangePskPasswordAsync(long id, string body);
        global::System.Threading.Tasks.Task ChangePskPasswordAsync(long id, string body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The five SetSsidMode* setters are keyed by the same kind of long id; four take a
        /// mode-specific request model, while the open mode takes none. None of them returns the
        /// resulting SSID, so to see the effect a caller reads it again, for example through
        /// ListSsidsAsync.
        /// </summary>
        global::System.Threading.Tasks.Task SetSsidModeWepAsync(long id, XiqSetSsidModeWepRequest body);
        global::System.Threading.Tasks.Task SetSsidModeWepAsync(long id, XiqSetSsidModeWepRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task SetSsidModePskAsync(long id, XiqSetSsidModePskRequest body);
        global::System.Threading.Tasks.Task SetSsidModePskAsync(long id, XiqSetSsidModePskRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task SetSsidModePpskAsync(long id, XiqSetSsidModePpskRequest body);
        global::System.Threading.Tasks.Task SetSsidModePpskAsync(long id, XiqSetSsidModePpskRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Unlike the other mode setters, this one carries no body: the id alone is the whole
        /// request.
        /// </summary>
        global::System.Threading.Tasks.Task SetSsidModeOpenAsync(long id);
        global::System.Threading.Tasks.Task SetSsidModeOpenAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The request model is specific to this mode and shares no type with the WEP, PSK or PPSK
        /// bodies, so a body built for one mode cannot be reused for another.
        /// </summary>
        global::System.Threading.Tasks.Task SetSsidModeDot1xAsync(long id, XiqSetSsidModeDot1xRequest body);
        global::System.Threading.Tasks.Task SetSsidModeDot1xAsync(long id, XiqSetSsidModeDot1xRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Internal RADIUS servers have the fullest set here: get, update and delete by id, paged
        /// list and create, plus DeleteBulkInternalRadiusServerAsync for several ids at once. The
        /// update returns the XiqInternalRadiusServer it produced.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqInternalRadiusServer> GetInternalRadiusServerAsync(long id);
        global::System.Threading.Tasks.Task<XiqInternalRadiusServer> GetInternalRadiusServerAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The update takes XiqUpdateInternalRadiusServerRequest, while creation takes
        /// XiqCreateInternalRadiusServerRequest, so the two paths need separately built request
        /// models.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqInternalRadiusServer> UpdateInternalRadiusServerAsync(long id, XiqUpdateInternalRadiusServerRequest body);
        global::System.Threading.Tasks.Task<XiqInternalRadiusServer> UpdateInternalRadiusServerAsync(long id, XiqUpdateInternalRadiusServerRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteInternalRadiusServerAsync(long id);
        global::System.Threading.Tasks.Task DeleteInternalRadiusServerAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Unlike the internal-server update, the external-server update returns a bare Task, so a
        /// caller that needs the stored state afterwards must call GetExternalRadiusServerAsync
        /// again.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqExternalRadiusServer> GetExternalRadiusServerAsync(long id);
        global::System.Threading.Tasks.Task<XiqExternalRadiusServer> GetExternalRadiusServerAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task UpdateExternalRadiusServerAsync(long id, XiqUpdateExternalRadiusServerRequest body);
        global::System.Threading.Tasks.Task UpdateExternalRadiusServerAsync(long id, XiqUpdateExternalRadiusServerRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteExternalRadiusServerAsync(long id);
        global::System.Threading.Tasks.Task DeleteExternalRadiusServerAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// RADIUS proxies are read, updated and deleted by id here; creation and paging are
        /// CreateRadiusProxyAsync and ListRadiusProxiesAsync, and AssignDevicesRadiusProxyAsync and
        /// RevokeDevicesRadiusProxyAsync take the proxy's id together with device ids.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqRadiusProxy> GetRadiusProxyAsync(long id);
        global::System.Threading.Tasks.Task<XiqRadiusProxy> GetRadiusProxyAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqRadiusProxy> UpdateRadiusProxyAsync(long id, XiqUpdateRadiusProxyRequest body);
        global::System.Threading.Tasks.Task<XiqRadiusProxy> UpdateRadiusProxyAsync(long id, XiqUpdateRadiusProxyRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteRadiusProxyAsync(long id);
        global::System.Threading.Tasks.Task DeleteRadiusProxyAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The get returns XiqRadiusClientObject, but the update below returns only a Task, so a
        /// read after update is the only way to confirm the stored values.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqRadiusClientObject> GetRadiusClientObjectAsync(long id);
        global::System.Threading.Tasks.Task<XiqRadiusClientObject> GetRadiusClientObjectAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task UpdateRadiusClientObjectAsync(long id, XiqUpdateRadiusClientObjectRequest body);
        global::System.Threading.Tasks.Task UpdateRadiusClientObjectAsync(long id, XiqUpdateRadiusClientObjectRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteRadiusClientObjectAsync(long id);
        global::System.Threading.Tasks.Task DeleteRadiusClientObjectAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The radio profile itself is read, updated and deleted here; the XiqRp* settings below
        /// are separate resources, each with its own get and update pair keyed by a long id.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqRadioProfile> GetRadioProfileAsync(long id);
        global::System.Threading.Tasks.Task<XiqRadioProfile> GetRadioProfileAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The update returns the XiqRadioProfile it produced, the same type as the get above, so a
        /// caller can replace a cached copy directly with the result.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqRadioProfile> UpdateRadioProfileAsync(long id, XiqUpdateRadioProfileRequest body);
        global::System.Threading.Tasks.Task<XiqRadioProfile> UpdateRadioProfileAsync(long id, XiqUpdateRadioProfileRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteRadioProfileAsync(long id);
        global::System.Threading.Tasks.Task DeleteRadioProfileAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Each XiqRp* settings resource here (WMM QoS, sensor scan, radio usage optimization,
        /// neighborhood analysis, miscellaneous, channel selection) has only a get and an update,
        /// and each update returns the same type its get returns. None of these six has a delete.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqRpWmmQosSettings> GetRpWmmQosSettingsAsync(long id);
        global::System.Threading.Tasks.Task<XiqRpWmmQosSettings> GetRpWmmQosSettingsAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqRpWmmQosSettings> UpdateRpWmmQosSettingsAsync(long id, XiqUpdateRpWmmQosSettingsRequest body);
        global::System.Threading.Tasks.Task<XiqRpWmmQosSettings> UpdateRpWmmQosSettingsAsync(long id, XiqUpdateRpWmmQosSettingsRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The sensor scan settings follow the same get/update shape; the update takes
        /// XiqUpdateRpSensorScanSettingsRequest, not the returned XiqRpSensorScanSettings.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqRpSensorScanSettings> GetRpSensorScanSettingsAsync(long id);
        global::System.Threading.Tasks.Task<XiqRpSensorScanSettings> GetRpSensorScanSettingsAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqRpSensorScanSettings> UpdateRpSensorScanSettingsAsync(long id, XiqUpdateRpSensorScanSettingsRequest body);
        global::System.Threading.Tasks.Task<XiqRpSensorScanSettings> UpdateRpSensorScanSettingsAsync(long id, XiqUpdateRpSensorScanSettingsRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The request model differs from the returned model, so round-tripping a read value means
        /// mapping it into XiqUpdateRpRadioUsageOptimizationRequest field by field.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqRpRadioUsageOptimization> GetRpRadioUsageOptimizationAsync(long id);
        global::System.Threading.Tasks.Task<XiqRpRadioUsageOptimization> GetRpRadioUsageOptimizationAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqRpRadioUsageOptimization> UpdateRpRadioUsageOptimizationAsync(long id, XiqUpdateRpRadioUsageOptimizationRequest body);
        global::System.Threading.Tasks.Task<XiqRpRadioUsageOptimization> UpdateRpRadioUsageOptimizationAsync(long id, XiqUpdateRpRadioUsageOptimizationRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// These method names drop the Rp part that the model types keep
        /// (XiqRpNeighborhoodAnalysis), so a search for the type name finds them while a search for
        /// the method pattern GetRp* does not.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqRpNeighborhoodAnalysis> GetNeighborhoodAnalysisAsync(long id);
        global::System.Threading.Tasks.Task<XiqRpNeighborhoodAnalysis> GetNeighborhoodAnalysisAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqRpNeighborhoodAnalysis> UpdateNeighborhoodAnalysisAsync(long id, XiqUpdateRpNeighborhoodAnalysisRequest body);
        global::System.Threading.Tasks.Task<XiqRpNeighborhoodAnalysis> UpdateNeighborhoodAnalysisAsync(long id, XiqUpdateRpNeighborhoodAnalysisRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The miscellaneous settings get and update are keyed by the same long id and exchange
        /// XiqRpMiscellaneousSettings, with the update taking its own request type.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqRpMiscellaneousSettings> GetRpMiscellaneousSettingsAsync(long id);
        global::System.Threading.Tasks.Task<XiqRpMiscellaneousSettings> GetRpMiscellaneousSettingsAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqRpMiscellaneousSettings> UpdateRpMiscellaneousSettingsAsync(long id, XiqUpdateRpMiscellaneousSettingsRequest body);
        global::System.Threading.Tasks.Task<XiqRpMiscellaneousSettings> UpdateRpMiscellaneousSettingsAsync(long id, XiqUpdateRpMiscellaneousSettingsRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Of the XiqRp* resources, the MAC OUI profile is the only one that can also be deleted,
        /// listed (ListRpMacOuiProfilesAsync) and created (CreateMacOuiProfileAsync, whose name
        /// lacks the Rp part).
        /// </summary>
        global::System.Threading.Tasks.Task<XiqRpMacOuiProfile> GetRpMacOuiProfileAsync(long id);
        global::System.Threading.Tasks.Task<XiqRpMacOuiProfile> GetRpMacOuiProfileAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqRpMacOuiProfile> UpdateRpMacOuiProfileAsync(long id, XiqUpdateRpMacOuiProfileRequest body);
        global::System.Threading.Tasks.Task<XiqRpMacOuiProfile> UpdateRpMacOuiProfileAsync(long id, XiqUpdateRpMacOuiProfileRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteRpMacOuiProfileAsync(long id);
        global::System.Threading.Tasks.Task DeleteRpMacOuiProfileAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Channel selection has only get and update; the update returns the XiqRpChannelSelection
        /// it produced.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqRpChannelSelection> GetRpChannelSelectionAsync(long id);
        global::System.Threading.Tasks.Task<XiqRpChannelSelection> GetRpChannelSelectionAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqRpChannelSelection> UpdateRpChannelSelectionAsync(long id, XiqUpdateRpChannelSelectionRequest body);
        global::System.Threading.Tasks.Task<XiqRpChannelSelection> UpdateRpChannelSelectionAsync(long id, XiqUpdateRpChannelSelectionRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Every key-based Pcg user operation is keyed by policyId rather than by a user id, and
        /// the read returns a plain List, not a paged result, so all users under that policyId come
        /// back in one response.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqKeyBasedPcgUser>> GetKeyBasedPcgUsersAsync(long policyId);
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqKeyBasedPcgUser>> GetKeyBasedPcgUsersAsync(long policyId, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Update, add and delete all take request models rather than id lists, and none returns
        /// anything, so GetKeyBasedPcgUsersAsync is the way to see the result of any of them.
        /// </summary>
        global::System.Threading.Tasks.Task UpdateKeyBasedPcgUsersAsync(long policyId, XiqUpdateKeyBasedPcgUsersRequest body);
        global::System.Threading.Tasks.Task UpdateKeyBasedPcgUsersAsync(long policyId, XiqUpdateKeyBasedPcgUsersRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task AddKeyBasedPcgUsersAsync(long policyId, XiqCreateKeyBasedPcgUsersRequest body);
        global::System.Threading.Tasks.Task AddKeyBasedPcgUsersAsync(long policyId, XiqCreateKeyBasedPcgUsersRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The delete sends its selection in a XiqDeleteKeyBasedPcgUsersRequest body, unlike
        /// DeletePcgAsync, which takes the ids directly as an IEnumerable&lt;long&gt;.
        /// </summary>
        global::System.Threading.Tasks.Task DeleteKeyBasedPcgUsersAsync(long policyId, XiqDeleteKeyBasedPcgUsersRequest body);
        global::System.Threading.Tasks.Task DeleteKeyBasedPcgUsersAsync(long policyId, XiqDeleteKeyBasedPcgUsersRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Network policies are read, updated and deleted by id here, created by
        /// CreateNetworkPolicyAsync and paged by ListNetworkPolicesAsync.
        /// GetDeviceNetworkPolicyAsync and QueryDevicesNetworkPolicyAsync return the same
        /// XiqNetworkPolicy type.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqNetworkPolicy> GetNetworkPolicyAsync(long id);
        global::System.Threading.Tasks.Task<XiqNetworkPolicy> GetNetworkPolicyAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The update returns the XiqNetworkPolicy it produced, so the result can replace a copy
        /// obtained from GetNetworkPolicyAsync.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqNetworkPolicy> UpdateNetworkPolicyAsync(long id, XiqUpdateNetworkPolicyRequest body);
        global::System.Threading.Tasks.Task<XiqNetworkPolicy> UpdateNetworkPolicyAsync(long id, XiqUpdateNetworkPolicyRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteNetworkPolicyAsync(long id);
        global::System.Threading.Tasks.Task DeleteNetworkPolicyAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The location update returns the XiqLocation it produced, the same type that
        /// CreateLocationAsync, InitializeLocationAsync and GetLocationTreeAsync return.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqLocation> UpdateLocationAsync(long id, XiqUpdateLocationRequest body);
        global::System.Threading.Tasks.Task<XiqLocation> UpdateLocationAsync(long id, XiqUpdateLocationRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// force_delete is a nullable bool, so null is accepted alongside true and false. The
        /// result is a string, unlike most deletes here; DeleteSiteAsync has the same shape,
        /// DeleteBuildingAsync takes the flag but returns a bare Task, and DeleteFloorAsync takes
        /// no flag at all.
        /// </summary>
        global::System.Threading.Tasks.Task<string> DeleteLocationAsync(long id, bool? force_delete);
        global::System.Threading.Tasks.Task<string> DeleteLocationAsync(long id, bool? force_delete, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Sites have a get by id, unlike buildings and floors, which are read only through their
        /// paged lists (ListBuildingsAsync, ListFloorsAsync) or through the location tree and list
        /// methods.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqSite> GetSiteAsync(long id);
        global::System.Threading.Tasks.Task<XiqSite> GetSiteAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqSite> UpdateSiteAsync(long id, XiqUpdateSiteRequest body);
        global::System.Threading.Tasks.Task<XiqSite> UpdateSiteAsync(long id, XiqUpdateSiteRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Same shape as DeleteLocationAsync: a nullable force_delete flag and a string result, so
        /// a caller reading that string must treat it as free-form text, since no model describes
        /// it.
        /// </summary>
        global::System.Threading.Tasks.Task<string> DeleteSiteAsync(long id, bool? force_delete);
        global::System.Threading.Tasks.Task<string> DeleteSiteAsync(long id, bool? force_delete, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The floor update returns the XiqFloor it produced; the delete below takes only the id,
        /// with no force_delete flag, unlike the site, location and building deletes.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqFloor> UpdateFloorAsync(long id, XiqUpdateFloorRequest body);
        global::System.Threading.Tasks.Task<XiqFloor> UpdateFloorAsync(long id, XiqUpdateFloorRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteFloorAsync(long id);
        global::System.Threading.Tasks.Task DeleteFloorAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The building update returns XiqBuilding; the building delete below accepts force_delete
        /// but returns no value, so its outcome is known only from completion or fault.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqBuilding> UpdateBuildingAsync(long id, XiqUpdateBuildingRequest body);
        global::System.Threading.Tasks.Task<XiqBuilding> UpdateBuildingAsync(long id, XiqUpdateBuildingRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteBuildingAsync(long id, bool? force_delete);
        global::System.Threading.Tasks.Task DeleteBuildingAsync(long id, bool? force_delete, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// LDAP servers follow the get, update, delete by id pattern; listing and creation are
        /// ListLdapServersAsync and CreateLdapServerAsync.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqLdapServer> GetLdapServerAsync(long id);
        global::System.Threading.Tasks.Task<XiqLdapServer> GetLdapServerAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqLdapServer> UpdateLdapServerAsync(long id, XiqUpdateLdapServerRequest body);
        global::System.Threading.Tasks.Task<XiqLdapServer> UpdateLdapServerAsync(long id, XiqUpdateLdapServerRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteLdapServerAsync(long id);
        global::System.Threading.Tasks.Task DeleteLdapServerAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// IoT profile creation (CreateIotProfileAsync) and update both take the same
        /// XiqIotProfileRequest type, so one request model serves both; the update additionally
        /// needs the id.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqIotProfile> GetIotProfileAsync(long id);
        global::System.Threading.Tasks.Task<XiqIotProfile> GetIotProfileAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqIotProfile> UpdateIotProfileAsync(long id, XiqIotProfileRequest body);
        global::System.Threading.Tasks.Task<XiqIotProfile> UpdateIotProfileAsync(long id, XiqIotProfileRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteIotProfileAsync(long id);
        global::System.Threading.Tasks.Task DeleteIotProfileAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The get returns the same XiqHiqContext type that SetHiqContextAsync accepts, so a caller
        /// can read the context, change it and send it back. The setter returns nothing, so a
        /// second get is how to confirm the change.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqHiqContext> GetHiqContextAsync();
        global::System.Threading.Tasks.Task<XiqHiqContext> GetHiqContextAsync(global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task SetHiqContextAsync(XiqHiqContext body);
        global::System.Threading.Tasks.Task SetHiqContextAsync(XiqHiqContext body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The reading org ids are a list while the creating org id below is a single long, so
        /// reading can cover several organizations at once but creation targets one. The setter
        /// takes any IEnumerable&lt;long&gt;, including an empty one.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<long>> GetReadingOrgIdsAsync();
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<long>> GetReadingOrgIdsAsync(global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task SetReadingOrgIdsAsync(System.Collections.Generic.IEnumerable<long> body);
        global::System.Threading.Tasks.Task SetReadingOrgIdsAsync(System.Collections.Generic.IEnumerable<long> body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Returns a non-nullable long, so the signature has no way to signal "none" other than a
        /// particular value or a faulted task.
        /// </summary>
        global::System.Threading.Tasks.Task<long> GetCreatingOrgIdAsync();
        global::System.Threading.Tasks.Task<long> GetCreatingOrgIdAsync(global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task SetCreatingOrgIdAsync(long body);
        global::System.Threading.Tasks.Task SetCreatingOrgIdAsync(long body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The end-user update returns XiqEndUser; end users are otherwise created by
        /// CreateEndUserAsync, paged by ListEndUsersAsync and given new passwords by
        /// RegenerateEndUserPasswordAsync.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqEndUser> UpdateEndUserAsync(long id, XiqUpdateEndUserRequest body);
        global::System.Threading.Tasks.Task<XiqEndUser> UpdateEndUserAsync(long id, XiqUpdateEndUserRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Takes a long id and returns nothing; it is the only delete declared among the end-user
        /// methods.
        /// </summary>
        global::System.Threading.Tasks.Task DeleteSsidUserAsync(long id);
        global::System.Threading.Tasks.Task DeleteSsidUserAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// These three act on one device's network policy by device id. The bulk counterparts
        /// (AssignDevicesNetworkPolicyAsync, RevokeDevicesNetworkPolicyAsync,
        /// QueryDevicesNetworkPolicyAsync) take request or filter models instead.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqNetworkPolicy> GetDeviceNetworkPolicyAsync(long id);
        global::System.Threading.Tasks.Task<XiqNetworkPolicy> GetDeviceNetworkPolicyAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Both arguments are longs, so swapping id and networkPolicyId compiles without error;
        /// callers should pass them by name to keep the order right.
        /// </summary>
        global::System.Threading.Tasks.Task AssignDeviceNetworkPolicyAsync(long id, long networkPolicyId);
        global::System.Threading.Tasks.Task AssignDeviceNetworkPolicyAsync(long id, long networkPolicyId, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task RevokeDeviceNetworkPolicyAsync(long id);
        global::System.Threading.Tasks.Task RevokeDeviceNetworkPolicyAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The single-device location read returns XiqDeviceLocation, the same value type the bulk
        /// QueryDevicesLocationAsync returns in its dictionary.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqDeviceLocation> GetDeviceLocationAsync(long id);
        global::System.Threading.Tasks.Task<XiqDeviceLocation> GetDeviceLocationAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The assignment is given as a XiqDeviceLocationAssignment model, while the bulk path uses
        /// XiqAssignDevicesLocationRequest, so the two need different request objects.
        /// </summary>
        global::System.Threading.Tasks.Task AssignDeviceLocationAsync(long id, XiqDeviceLocationAssignment body);
        global::System.Threading.Tasks.Task AssignDeviceLocationAsync(long id, XiqDeviceLocationAssignment body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task RevokeDeviceLocationAsync(long id);
        global::System.Threading.Tasks.Task RevokeDeviceLocationAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The string parameter is named hostname here but body in ChangeDeviceDescriptionAsync;
        /// body is the name NSwag gives to a request body, so the two values are likely carried
        /// differently in the request.
        /// </summary>
        global::System.Threading.Tasks.Task ChangeHostnameAsync(long id, string hostname);
        global::System.Threading.Tasks.Task ChangeHostnameAsync(long id, string hostname, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task ChangeDeviceDescriptionAsync(long id, string body);
        global::System.Threading.Tasks.Task ChangeDeviceDescriptionAsync(long id, string body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The device ids come first and the proxy id second; RevokeDevicesRadiusProxyAsync at the
        /// end takes only the device ids, so no proxy id is needed to revoke.
        /// </summary>
        global::System.Threading.Tasks.Task AssignDevicesRadiusProxyAsync(System.Collections.Generic.IEnumerable<long> ids, long radiusProxyId);
        global::System.Threading.Tasks.Task AssignDevicesRadiusProxyAsync(System.Collections.Generic.IEnumerable<long> ids, long radiusProxyId, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The iBeacon change is declared only in bulk form through a request model, while the read
        /// (GetDeviceIbeaconAsync) works on one device id.
        /// </summary>
        global::System.Threading.Tasks.Task ChangeDevicesIbeaconAsync(XiqChangeDevicesIbeaconRequest body);
        global::System.Threading.Tasks.Task ChangeDevicesIbeaconAsync(XiqChangeDevicesIbeaconRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// This action call takes a nullable async flag and returns nothing, whereas the three
        /// anomaly update methods below return XiqCopilotAnomaliesActionResponse. In C#, async is a
        /// contextual keyword, so it is a legal parameter name here.
        /// </summary>
        global::System.Threading.Tasks.Task UpdateCopilotAnomaliesDevicesActionAsync(bool? async, XiqUpdateAnomaliesAndDevicesRequest body);
        global::System.Threading.Tasks.Task UpdateCopilotAnomaliesDevicesActionAsync(bool? async, XiqUpdateAnomaliesAndDevicesRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// UpdateAnomalyActionAsync, UpdateAnomalyDeviceActionAsync and
        /// UpdateAnomaliesFeedbackAsync take different request models but return the same
        /// XiqCopilotAnomaliesActionResponse, so one result handler can serve all three.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqCopilotAnomaliesActionResponse> UpdateAnomalyActionAsync(XiqAnomaliesUpdateActionRequest body);
        global::System.Threading.Tasks.Task<XiqCopilotAnomaliesActionResponse> UpdateAnomalyActionAsync(XiqAnomaliesUpdateActionRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqCopilotAnomaliesActionResponse> UpdateAnomalyDeviceActionAsync(XiqAnomaliesDeviceUpdateActionRequest body);
        global::System.Threading.Tasks.Task<XiqCopilotAnomaliesActionResponse> UpdateAnomalyDeviceActionAsync(XiqAnomaliesDeviceUpdateActionRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqCopilotAnomaliesActionResponse> UpdateAnomaliesFeedbackAsync(XiqAnomaliesFeedbackRequest body);
        global::System.Threading.Tasks.Task<XiqCopilotAnomaliesActionResponse> UpdateAnomaliesFeedbackAsync(XiqAnomaliesFeedbackRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The aliases are sent as a sequence of XiqClientMacAddressAlias and nothing is returned,
        /// so the call cannot report which entries were applied.
        /// </summary>
        global::System.Threading.Tasks.Task SetClientsAliasesAsync(System.Collections.Generic.IEnumerable<XiqClientMacAddressAlias> body);
        global::System.Threading.Tasks.Task SetClientsAliasesAsync(System.Collections.Generic.IEnumerable<XiqClientMacAddressAlias> body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Classification rules are read, updated and deleted by id here;
        /// ListClassificationRulesAsync and CreateClassificationRuleAsync handle paging and
        /// creation.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqClassificationRule> GetClassificationRuleAsync(long id);
        global::System.Threading.Tasks.Task<XiqClassificationRule> GetClassificationRuleAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqClassificationRule> UpdateClassificationRuleAsync(long id, XiqUpdateClassificationRuleRequest body);
        global::System.Threading.Tasks.Task<XiqClassificationRule> UpdateClassificationRuleAsync(long id, XiqUpdateClassificationRuleRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteClassificationRuleAsync(long id);
        global::System.Threading.Tasks.Task DeleteClassificationRuleAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Cloud config groups follow the same get, update, delete, list and create pattern, with
        /// the update returning the XiqCloudConfigGroup it produced.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqCloudConfigGroup> GetCloudConfigGroupAsync(long id);
        global::System.Threading.Tasks.Task<XiqCloudConfigGroup> GetCloudConfigGroupAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqCloudConfigGroup> UpdateCloudConfigGroupAsync(long id, XiqUpdateCloudConfigGroupRequest body);
        global::System.Threading.Tasks.Task<XiqCloudConfigGroup> UpdateCloudConfigGroupAsync(long id, XiqUpdateCloudConfigGroupRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteCloudConfigGroupAsync(long id);
        global::System.Threading.Tasks.Task DeleteCloudConfigGroupAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Alert webhook subscriptions are handled by id here, created by
        /// CreateAlertWebhookSubscriptionAsync, listed unpaged by
        /// ListAlertWebhookSubscriptionsAsync and removed in bulk by
        /// DeleteBulkAlertSubscriptionWebhookAsync. They are a separate resource from the
        /// XiqWebhookSubscription set of ListAsync and CreateSubscriptionsAsync.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqAlertWebhookSubscription> GetAlertWebhookSubscriptionAsync(long id);
        global::System.Threading.Tasks.Task<XiqAlertWebhookSubscription> GetAlertWebhookSubscriptionAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqAlertWebhookSubscription> UpdateAlertWebhookSubscriptionAsync(long id, XiqUpdateAlertWebhookSubscriptionRequest body);
        global::System.Threading.Tasks.Task<XiqAlertWebhookSubscription> UpdateAlertWebhookSubscriptionAsync(long id, XiqUpdateAlertWebhookSubscriptionRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteAlertWebhookSubscriptionAsync(long id);
        global::System.Threading.Tasks.Task DeleteAlertWebhookSubscriptionAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Email subscriptions mirror the webhook ones and add VerifySubscriptionEmailAsync; their
        /// bulk delete returns XiqDeleteBulkAlertSubscriptionEmailResponse.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqAlertEmailSubscription> GetAlertEmailSubscriptionAsync(long id);
        global::System.Threading.Tasks.Task<XiqAlertEmailSubscription> GetAlertEmailSubscriptionAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqAlertEmailSubscription> UpdateAlertEmailSubscriptionAsync(long id, XiqUpdateAlertEmailSubscriptionRequest body);
        global::System.Threading.Tasks.Task<XiqAlertEmailSubscription> UpdateAlertEmailSubscriptionAsync(long id, XiqUpdateAlertEmailSubscriptionRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteAlertEmailSubscriptionAsync(long id);
        global::System.Threading.Tasks.Task DeleteAlertEmailSubscriptionAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Every alert rule method takes both policyId and ruleId, so a rule is addressed only
        /// through its policy. The two ids are both longs and can be swapped without a compile
        /// error.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqAlertRule> GetAlertRuleAsync(long policyId, long ruleId);
        global::System.Threading.Tasks.Task<XiqAlertRule> GetAlertRuleAsync(long policyId, long ruleId, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The update returns the XiqAlertRule it produced, as do EnableAlertRuleAsync and
        /// DisableAlertRuleAsync, so all three yield a fresh copy of the rule.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqAlertRule> UpdateAlertRuleAsync(long policyId, long ruleId, XiqUpdateAlertRuleRequest body);
        global::System.Threading.Tasks.Task<XiqAlertRule> UpdateAlertRuleAsync(long policyId, long ruleId, XiqUpdateAlertRuleRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Alert policy create and update both take XiqAlertPolicyFilter, so one request object can
        /// serve both; listing goes through ListAlertPoliciesAsync, which returns
        /// XiqListAlertPolicies rather than a paged type.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqAlertPolicy> GetAlertPolicyAsync(long id);
        global::System.Threading.Tasks.Task<XiqAlertPolicy> GetAlertPolicyAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqAlertPolicy> UpdateAlertPolicyAsync(long id, XiqAlertPolicyFilter body);
        global::System.Threading.Tasks.Task<XiqAlertPolicy> UpdateAlertPolicyAsync(long id, XiqAlertPolicyFilter body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteAlertPolicyAsync(long id);
        global::System.Threading.Tasks.Task DeleteAlertPolicyAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The read returns a XiqDefaultDevicePassword model, but the update takes a plain string,
        /// so the read result cannot be sent back as is.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqDefaultDevicePassword> GetDefaultDevicePasswordAsync();
        global::System.Threading.Tasks.Task<XiqDefaultDevicePassword> GetDefaultDevicePasswordAsync(global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task UpdateDefaultDevicePasswordAsync(string body);
        global::System.Threading.Tasks.Task UpdateDefaultDevicePasswordAsync(string body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// VLAN profiles page through ListVlanProfilesAsync; creation returns the new
        /// XiqVlanProfile, and single profiles are read, deleted and updated by id further down.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqVlanProfile> ListVlanProfilesAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqVlanProfile> ListVlanProfilesAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqVlanProfile> CreateVlanProfileAsync(XiqCreateVlanProfileRequest body);
        global::System.Threading.Tasks.Task<XiqVlanProfile> CreateVlanProfileAsync(XiqCreateVlanProfileRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// This bulk delete selects profiles through XiqVlanProfileFilter instead of ids, takes the
        /// nullable async flag, and returns nothing, unlike the single-profile
        /// DeleteVlanProfileAsync, which needs only an id.
        /// </summary>
        global::System.Threading.Tasks.Task DeleteVlanProfilesAsync(bool? async, XiqVlanProfileFilter body);
        global::System.Threading.Tasks.Task DeleteVlanProfilesAsync(bool? async, XiqVlanProfileFilter body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Users are paged here and created with CreateUserAsync, which returns the new XiqUser;
        /// GetUserAsync, UpdateUserAsync, DeleteUserAsync and GetCurrentUserAsync complete the set.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqUser> ListUsersAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqUser> ListUsersAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqUser> CreateUserAsync(XiqCreateUserRequest body);
        global::System.Threading.Tasks.Task<XiqUser> CreateUserAsync(XiqCreateUserRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// External users are paged here; GrantExternalUserAsync creates access and returns the
        /// XiqExternalUser, and RevokeExternalUserAsync removes it by id.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqExternalUser> ListExternalUsersAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqExternalUser> ListExternalUsersAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqExternalUser> GrantExternalUserAsync(XiqGrantExternalUserRequest body);
        global::System.Threading.Tasks.Task<XiqExternalUser> GrantExternalUserAsync(XiqGrantExternalUserRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Both filters are nullable enums, so null is accepted for either; the same
        /// XiqPasswordType enum also filters ListSmsTemplatesAsync and ListEmailTemplatesAsync.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqUserGroup> ListUserGroupsAsync(int? page, int? limit, XiqPasswordDbLocation? password_db_location, XiqPasswordType? password_type);
        global::System.Threading.Tasks.Task<PagedXiqUserGroup> ListUserGroupsAsync(int? page, int? limit, XiqPasswordDbLocation? password_db_location, XiqPasswordType? password_type, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqUserGroup> CreateUserGroupAsync(XiqCreateUserGroupRequest body);
        global::System.Threading.Tasks.Task<XiqUserGroup> CreateUserGroupAsync(XiqCreateUserGroupRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Profiles created here return XiqUserProfile, the same type that GetUserProfileAsync and
        /// UpdateCoUserProfileAsync return.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqUserProfile> ListUserProfilesAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqUserProfile> ListUserProfilesAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqUserProfile> CreateUserProfileAsync(XiqCreateUserProfileRequest body);
        global::System.Threading.Tasks.Task<XiqUserProfile> CreateUserProfileAsync(XiqCreateUserProfileRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Returns the whole XiqWebhookSubscription list without paging parameters, so every entry
        /// comes back in one response.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqWebhookSubscription>> ListAsync();
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqWebhookSubscription>> ListAsync(global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The batch create returns nothing, so ListAsync is the only method here that returns
        /// XiqWebhookSubscription entries, and DeleteSubscriptionAsync removes one by id.
        /// </summary>
        global::System.Threading.Tasks.Task CreateSubscriptionsAsync(System.Collections.Generic.IEnumerable<XiqCreateWebhookSubscriptionRequest> body);
        global::System.Threading.Tasks.Task CreateSubscriptionsAsync(System.Collections.Generic.IEnumerable<XiqCreateWebhookSubscriptionRequest> body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Both the target id and the attached item are longs, the second sent as the body; they
        /// can be swapped without a compile error.
        /// </summary>
        global::System.Threading.Tasks.Task AttachUserProfileToSsidAsync(long id, long body);
        global::System.Threading.Tasks.Task AttachUserProfileToSsidAsync(long id, long body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task AttachRadiusServerGroupToSsidAsync(long id, long body);
        global::System.Threading.Tasks.Task AttachRadiusServerGroupToSsidAsync(long id, long body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// EnableSsidCwpAsync and AttachCwpToSsidAsync both take a long body, while
        /// DisableSsidCwpAsync takes only the id, so disabling needs no reference to the item that
        /// was enabled.
        /// </summary>
        global::System.Threading.Tasks.Task EnableSsidCwpAsync(long id, long body);
        global::System.Threading.Tasks.Task EnableSsidCwpAsync(long id, long body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DisableSsidCwpAsync(long id);
        global::System.Threading.Tasks.Task DisableSsidCwpAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task AttachCwpToSsidAsync(long id, long body);
        global::System.Threading.Tasks.Task AttachCwpToSsidAsync(long id, long body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The new name travels as a raw string body with no request model, so any naming rule is
        /// not visible in the signature.
        /// </summary>
        global::System.Threading.Tasks.Task RenameSsidAsync(long id, string body);
        global::System.Threading.Tasks.Task RenameSsidAsync(long id, string body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Internal RADIUS servers page with nullable page and limit; the create below returns the
        /// new XiqInternalRadiusServer.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqInternalRadiusServer> ListInternalRadiusServersAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqInternalRadiusServer> ListInternalRadiusServersAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqInternalRadiusServer> CreateInternalRadiusServerAsync(XiqCreateInternalRadiusServerRequest body);
        global::System.Threading.Tasks.Task<XiqInternalRadiusServer> CreateInternalRadiusServerAsync(XiqCreateInternalRadiusServerRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// This bulk delete takes the ids as a sequence and a nullable async flag, and returns
        /// nothing, so which ids were removed cannot be read from its result.
        /// </summary>
        global::System.Threading.Tasks.Task DeleteBulkInternalRadiusServerAsync(System.Collections.Generic.IEnumerable<long> ids, bool? async);
        global::System.Threading.Tasks.Task DeleteBulkInternalRadiusServerAsync(System.Collections.Generic.IEnumerable<long> ids, bool? async, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// External RADIUS servers page here and are created with a request model that returns the
        /// new XiqExternalRadiusServer.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqExternalRadiusServer> ListExternalRadiusServersAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqExternalRadiusServer> ListExternalRadiusServersAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqExternalRadiusServer> CreateExternalRadiusServerAsync(XiqCreateExternalRadiusServerRequest body);
        global::System.Threading.Tasks.Task<XiqExternalRadiusServer> CreateExternalRadiusServerAsync(XiqCreateExternalRadiusServerRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// RADIUS proxies page here; creation returns the XiqRadiusProxy it produced.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqRadiusProxy> ListRadiusProxiesAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqRadiusProxy> ListRadiusProxiesAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqRadiusProxy> CreateRadiusProxyAsync(XiqCreateRadiusProxyRequest body);
        global::System.Threading.Tasks.Task<XiqRadiusProxy> CreateRadiusProxyAsync(XiqCreateRadiusProxyRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Client objects page here; their creation returns the new XiqRadiusClientObject, though
        /// their update returns nothing.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqRadiusClientObject> ListRadiusClientObjectsAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqRadiusClientObject> ListRadiusClientObjectsAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqRadiusClientObject> CreateRadiusClientObjectAsync(XiqCreateRadiusClientObjectRequest body);
        global::System.Threading.Tasks.Task<XiqRadiusClientObject> CreateRadiusClientObjectAsync(XiqCreateRadiusClientObjectRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Radio profiles page here; creation returns the new XiqRadioProfile.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqRadioProfile> ListRadioProfilesAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqRadioProfile> ListRadioProfilesAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqRadioProfile> CreateRadioProfileAsync(XiqCreateRadioProfileRequest body);
        global::System.Threading.Tasks.Task<XiqRadioProfile> CreateRadioProfileAsync(XiqCreateRadioProfileRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Listing keeps the Rp part in its name, but the create below is named
        /// CreateMacOuiProfileAsync; both exchange XiqRpMacOuiProfile types.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqRpMacOuiProfile> ListRpMacOuiProfilesAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqRpMacOuiProfile> ListRpMacOuiProfilesAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqRpMacOuiProfile> CreateMacOuiProfileAsync(XiqCreateRpMacOuiProfileRequest body);
        global::System.Threading.Tasks.Task<XiqRpMacOuiProfile> CreateMacOuiProfileAsync(XiqCreateRpMacOuiProfileRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// ListKeyBasedPrivateClientGroupsAsync returns an unpaged list, and the setup call below
        /// is the only Pcg operation that takes no policyId, carrying everything in
        /// XiqInitKeyBasedPcgNetworkPolicyRequest.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqKeyBasedPcg>> ListKeyBasedPrivateClientGroupsAsync();
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqKeyBasedPcg>> ListKeyBasedPrivateClientGroupsAsync(global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task SetupKeyBasedPrivateClientGroupNetworkPolicyAsync(XiqInitKeyBasedPcgNetworkPolicyRequest body);
        global::System.Threading.Tasks.Task SetupKeyBasedPrivateClientGroupNetworkPolicyAsync(XiqInitKeyBasedPcgNetworkPolicyRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Port assignments are read and written per policyId; the assign call returns
        /// XiqPcgAssignPortsResponse, while the read returns XiqGetPortAssignmentDetailsResponse.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqGetPortAssignmentDetailsResponse> GetPortAssignmentsAsync(long policyId);
        global::System.Threading.Tasks.Task<XiqGetPortAssignmentDetailsResponse> GetPortAssignmentsAsync(long policyId, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqPcgAssignPortsResponse> AssignPortsAsync(long policyId, XiqPcgAssignPortsRequest body);
        global::System.Threading.Tasks.Task<XiqPcgAssignPortsResponse> AssignPortsAsync(long policyId, XiqPcgAssignPortsRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// GenerateKeysAsync and EmailKeysAsync take the same policyId and user id list and both
        /// return nothing, so their results are not observable from these signatures.
        /// </summary>
        global::System.Threading.Tasks.Task GenerateKeysAsync(long policyId, System.Collections.Generic.IEnumerable<long> userIds);
        global::System.Threading.Tasks.Task GenerateKeysAsync(long policyId, System.Collections.Generic.IEnumerable<long> userIds, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task EmailKeysAsync(long policyId, System.Collections.Generic.IEnumerable<long> userIds);
        global::System.Threading.Tasks.Task EmailKeysAsync(long policyId, System.Collections.Generic.IEnumerable<long> userIds, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Onboarding is keyed by policyId and a request model and returns nothing.
        /// </summary>
        global::System.Threading.Tasks.Task OnboardKeyBasedPrivateClientGroupAsync(long policyId, XiqOnboardKeyBasedPcgRequest body);
        global::System.Threading.Tasks.Task OnboardKeyBasedPrivateClientGroupAsync(long policyId, XiqOnboardKeyBasedPcgRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The packet capture list takes a search string, paging, a nullable sort field and order,
        /// and a field selection that is the same XiqPacketCaptureField type used by
        /// GetPacketCaptureAsync.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqPacketCapture> ListPacketCapturesAsync(string searchString, int? page, int? limit, XiqPacketCaptureSortField? sortField, XiqSortOrder? order, System.Collections.Generic.IEnumerable<XiqPacketCaptureField> fields);
        global::System.Threading.Tasks.Task<PagedXiqPacketCapture> ListPacketCapturesAsync(string searchString, int? page, int? limit, XiqPacketCaptureSortField? sortField, XiqSortOrder? order, System.Collections.Generic.IEnumerable<XiqPacketCaptureField> fields, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Creation takes and returns XiqPacketCapture itself, not a separate Create request type
        /// as most creates here do.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqPacketCapture> CreatePacketCaptureAsync(XiqPacketCapture body);
        global::System.Threading.Tasks.Task<XiqPacketCapture> CreatePacketCaptureAsync(XiqPacketCapture body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// UploadPacketCaptureFilesAsync and StopPacketCaptureAsync act on a capture id; stopping
        /// needs a XiqCaptureStopRequest body, uploading needs none.
        /// </summary>
        global::System.Threading.Tasks.Task UploadPacketCaptureFilesAsync(long id);
        global::System.Threading.Tasks.Task UploadPacketCaptureFilesAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task StopPacketCaptureAsync(long id, XiqCaptureStopRequest body);
        global::System.Threading.Tasks.Task StopPacketCaptureAsync(long id, XiqCaptureStopRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// CancelOperationAsync, GetOperationAsync and DeleteOperationAsync are the only methods
        /// here keyed by a string operationId rather than a long id.
        /// </summary>
        global::System.Threading.Tasks.Task CancelOperationAsync(string operationId);
        global::System.Threading.Tasks.Task CancelOperationAsync(string operationId, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The list filters by policy names, keyword, selected fields and a nullable view; every
        /// filter parameter is a reference or nullable type, so null is accepted for each.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqNetworkPolicy> ListNetworkPolicesAsync(int? page, int? limit, System.Collections.Generic.IEnumerable<string> policyNames, string keyword, System.Collections.Generic.IEnumerable<XiqNetworkPolicyField> fields, XiqNetworkPolicyView? view);
        global::System.Threading.Tasks.Task<PagedXiqNetworkPolicy> ListNetworkPolicesAsync(int? page, int? limit, System.Collections.Generic.IEnumerable<string> policyNames, string keyword, System.Collections.Generic.IEnumerable<XiqNetworkPolicyField> fields, XiqNetworkPolicyView? view, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqNetworkPolicy> CreateNetworkPolicyAsync(XiqCreateNetworkPolicyRequest body);
        global::System.Threading.Tasks.Task<XiqNetworkPolicy> CreateNetworkPolicyAsync(XiqCreateNetworkPolicyRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// SSIDs are added to and removed from a policy by passing their ids as the body; both
        /// calls return nothing, so ListSsidsByNetworkPolicyAsync is the way to see the result.
        /// </summary>
        global::System.Threading.Tasks.Task DeleteSsidsFromNetworkPolicyAsync(long id, System.Collections.Generic.IEnumerable<long> body);
        global::System.Threading.Tasks.Task DeleteSsidsFromNetworkPolicyAsync(long id, System.Collections.Generic.IEnumerable<long> body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task AddSsidsToNetworkPolicyAsync(long id, System.Collections.Generic.IEnumerable<long> body);
        global::System.Threading.Tasks.Task AddSsidsToNetworkPolicyAsync(long id, System.Collections.Generic.IEnumerable<long> body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// This report call takes nullable startTime and endTime, unlike ListAuditLogsAsync, whose
        /// time bounds are required longs. It returns XiqAuditLogReport;
        /// DownloadAuditLogsReportAsync fetches a report's content by long id.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqAuditLogReport> AuditLogsReportAsync(XiqAuditLogSortField? sortField, XiqSortOrder? sortOrder, System.Collections.Generic.IEnumerable<XiqAuditLogCategory> categories, string username, long? startTime, long? endTime, int? timeZoneOffset, string keyword, bool? async);
        global::System.Threading.Tasks.Task<XiqAuditLogReport> AuditLogsReportAsync(XiqAuditLogSortField? sortField, XiqSortOrder? sortOrder, System.Collections.Generic.IEnumerable<XiqAuditLogCategory> categories, string username, long? startTime, long? endTime, int? timeZoneOffset, string keyword, bool? async, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// LogoutAsync takes nothing and returns nothing; LoginAsync returns XiqLoginResponse, the
        /// same type SwitchAccountAsync returns.
        /// </summary>
        global::System.Threading.Tasks.Task LogoutAsync();
        global::System.Threading.Tasks.Task LogoutAsync(global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqLoginResponse> LoginAsync(XiqLoginRequest body);
        global::System.Threading.Tasks.Task<XiqLoginResponse> LoginAsync(XiqLoginRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Both CreateLocationAsync and InitializeLocationAsync return XiqLocation, but they take
        /// different request models, so they are not interchangeable.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqLocation> CreateLocationAsync(XiqCreateLocationRequest body);
        global::System.Threading.Tasks.Task<XiqLocation> CreateLocationAsync(XiqCreateLocationRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Sites, floors and buildings share the same list shape: nullable page and limit, a name
        /// filter and a nullable XiqSortOrder.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqSite> ListSitesAsync(int? page, int? limit, string name, XiqSortOrder? order);
        global::System.Threading.Tasks.Task<PagedXiqSite> ListSitesAsync(int? page, int? limit, string name, XiqSortOrder? order, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqSite> CreateSiteAsync(XiqCreateSiteRequest body);
        global::System.Threading.Tasks.Task<XiqSite> CreateSiteAsync(XiqCreateSiteRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Floors follow the site list shape; the create below returns the XiqFloor it produced.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqFloor> ListFloorsAsync(int? page, int? limit, string name, XiqSortOrder? order);
        global::System.Threading.Tasks.Task<PagedXiqFloor> ListFloorsAsync(int? page, int? limit, string name, XiqSortOrder? order, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqFloor> CreateFloorAsync(XiqCreateFloorRequest body);
        global::System.Threading.Tasks.Task<XiqFloor> CreateFloorAsync(XiqCreateFloorRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The upload takes NSwag's FileParameter, which wraps a stream for a multipart request;
        /// the signature carries no floor id, so the file is not tied to a floor by this call
        /// alone.
        /// </summary>
        global::System.Threading.Tasks.Task UploadFloorplanAsync(FileParameter file);
        global::System.Threading.Tasks.Task UploadFloorplanAsync(FileParameter file, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Buildings follow the site list shape; the create returns XiqBuilding.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqBuilding> ListBuildingsAsync(int? page, int? limit, string name, XiqSortOrder? order);
        global::System.Threading.Tasks.Task<PagedXiqBuilding> ListBuildingsAsync(int? page, int? limit, string name, XiqSortOrder? order, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqBuilding> CreateBuildingAsync(XiqCreateBuildingRequest body);
        global::System.Threading.Tasks.Task<XiqBuilding> CreateBuildingAsync(XiqCreateBuildingRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Initialization returns a XiqLocation like CreateLocationAsync but is driven by
        /// XiqInitializeLocationRequest.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqLocation> InitializeLocationAsync(XiqInitializeLocationRequest body);
        global::System.Threading.Tasks.Task<XiqLocation> InitializeLocationAsync(XiqInitializeLocationRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// LDAP servers page with nullable page and limit; the create returns the new
        /// XiqLdapServer.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqLdapServer> ListLdapServersAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqLdapServer> ListLdapServersAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqLdapServer> CreateLdapServerAsync(XiqCreateLdapServerRequest body);
        global::System.Threading.Tasks.Task<XiqLdapServer> CreateLdapServerAsync(XiqCreateLdapServerRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// IoT profiles page here, and the create below takes the same XiqIotProfileRequest as the
        /// update.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqIotProfile> ListIotProfilesAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqIotProfile> ListIotProfilesAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqIotProfile> CreateIotProfileAsync(XiqIotProfileRequest body);
        global::System.Threading.Tasks.Task<XiqIotProfile> CreateIotProfileAsync(XiqIotProfileRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Organizations are returned as one unpaged list; creation returns the new
        /// XiqOrganization, RenameOrganizationAsync takes a raw string body and
        /// DeleteOrganizationAsync takes an id.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqOrganization>> ListOrganizationsAsync();
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqOrganization>> ListOrganizationsAsync(global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqOrganization> CreateOrganizationAsync(XiqCreateOrganizationRequest body);
        global::System.Threading.Tasks.Task<XiqOrganization> CreateOrganizationAsync(XiqCreateOrganizationRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The new name is a plain string body; nothing is returned, so ListOrganizationsAsync is
        /// the way to see the new name.
        /// </summary>
        global::System.Threading.Tasks.Task RenameOrganizationAsync(long id, string body);
        global::System.Threading.Tasks.Task RenameOrganizationAsync(long id, string body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The end-user list filters by group ids and usernames as sequences; the parameter names
        /// keep the underscore form (user_group_ids) used by the API.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqEndUser> ListEndUsersAsync(int? page, int? limit, System.Collections.Generic.IEnumerable<long> user_group_ids, System.Collections.Generic.IEnumerable<string> usernames);
        global::System.Threading.Tasks.Task<PagedXiqEndUser> ListEndUsersAsync(int? page, int? limit, System.Collections.Generic.IEnumerable<long> user_group_ids, System.Collections.Generic.IEnumerable<string> usernames, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqEndUser> CreateEndUserAsync(XiqCreateEndUserRequest body);
        global::System.Threading.Tasks.Task<XiqEndUser> CreateEndUserAsync(XiqCreateEndUserRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Regenerating a password returns XiqRegenerateEndUserPasswordResponse, the only end-user
        /// operation that returns a dedicated response model.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqRegenerateEndUserPasswordResponse> RegenerateEndUserPasswordAsync(long id);
        global::System.Threading.Tasks.Task<XiqRegenerateEndUserPasswordResponse> RegenerateEndUserPasswordAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Stop and start are separate calls keyed by the same long id, each with its own request
        /// model, and neither returns a value.
        /// </summary>
        global::System.Threading.Tasks.Task StopThreadCommissionerAsync(long id, XiqThreadStopCommissionerRequest body);
        global::System.Threading.Tasks.Task StopThreadCommissionerAsync(long id, XiqThreadStopCommissionerRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task StartThreadCommissionerAsync(long id, XiqThreadStartCommissionerRequest body);
        global::System.Threading.Tasks.Task StartThreadCommissionerAsync(long id, XiqThreadStartCommissionerRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The status change takes XiqUpdateDeviceLevelSsidStatus, while
        /// GetDeviceLevelSsidStatusAsync returns a dictionary of XiqDeviceLevelSsidStatus, so
        /// reading and writing use different model types.
        /// </summary>
        global::System.Threading.Tasks.Task ChangeDeviceLevelSsidStatusAsync(long id, XiqUpdateDeviceLevelSsidStatus body);
        global::System.Threading.Tasks.Task ChangeDeviceLevelSsidStatusAsync(long id, XiqUpdateDeviceLevelSsidStatus body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The override takes a XiqDeviceLevelSsid model and returns nothing.
        /// </summary>
        global::System.Threading.Tasks.Task OverrideDeviceLevelSsidAsync(long id, XiqDeviceLevelSsid body);
        global::System.Threading.Tasks.Task OverrideDeviceLevelSsidAsync(long id, XiqDeviceLevelSsid body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Bouncing a port returns XiqBounceDevicePortResponse, so unlike most device actions here
        /// its outcome is available as data.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqBounceDevicePortResponse> BounceDevicePortAsync(long id, XiqBounceDevicePortRequest body);
        global::System.Threading.Tasks.Task<XiqBounceDevicePortResponse> BounceDevicePortAsync(long id, XiqBounceDevicePortRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The single-device manage and unmanage calls take an id; the bulk forms
        /// ChangeStatusToManageAsync and ChangeStatusToUnmanageAsync take a XiqDeviceFilter.
        /// </summary>
        global::System.Threading.Tasks.Task ChangeDeviceStatusToUnmanageAsync(long id);
        global::System.Threading.Tasks.Task ChangeDeviceStatusToUnmanageAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Reset takes the nullable async flag, but reboot does not; both return nothing.
        /// </summary>
        global::System.Threading.Tasks.Task ResetDeviceAsync(long id, bool? async);
        global::System.Threading.Tasks.Task ResetDeviceAsync(long id, bool? async, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task RebootDeviceAsync(long id);
        global::System.Threading.Tasks.Task RebootDeviceAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task ChangeDeviceStatusToManageAsync(long id);
        global::System.Threading.Tasks.Task ChangeDeviceStatusToManageAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The CLI lines go as a sequence of strings in the body, and the result is
        /// XiqSendCliResponse, the same type that the multi-device SendCliToDevicesAsync returns.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqSendCliResponse> SendCliToDeviceAsync(long id, System.Collections.Generic.IEnumerable<string> body);
        global::System.Threading.Tasks.Task<XiqSendCliResponse> SendCliToDeviceAsync(long id, System.Collections.Generic.IEnumerable<string> body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The OS mode change is declared only in bulk form, through XiqChangeDevicesOsModeRequest.
        /// </summary>
        global::System.Threading.Tasks.Task ChangeDevicesOsModeAsync(XiqChangeDevicesOsModeRequest body);
        global::System.Threading.Tasks.Task ChangeDevicesOsModeAsync(XiqChangeDevicesOsModeRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The bulk revoke selects devices through XiqDeviceFilter, the same filter type used by
        /// QueryDevicesNetworkPolicyAsync, RevokeDevicesLocationAsync, QueryDevicesLocationAsync,
        /// ChangeStatusToUnmanageAsync, RebootDevicesAsync, ChangeStatusToManageAsync and
        /// DeleteDevicesAsync, so one filter can drive several of these in turn.
        /// </summary>
        global::System.Threading.Tasks.Task RevokeDevicesNetworkPolicyAsync(XiqDeviceFilter body);
        global::System.Threading.Tasks.Task RevokeDevicesNetworkPolicyAsync(XiqDeviceFilter body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The result is a dictionary keyed by string, even though devices elsewhere in this
        /// interface are identified by long ids; the signature alone does not tie the keys to those
        /// ids, so lookups need care.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, XiqNetworkPolicy>> QueryDevicesNetworkPolicyAsync(XiqDeviceFilter body);
        global::System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, XiqNetworkPolicy>> QueryDevicesNetworkPolicyAsync(XiqDeviceFilter body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The bulk assignment uses its own request model, not XiqDeviceFilter, so the devices and
        /// the policy are both described inside XiqAssignDevicesNetworkPolicyRequest.
        /// </summary>
        global::System.Threading.Tasks.Task AssignDevicesNetworkPolicyAsync(XiqAssignDevicesNetworkPolicyRequest body);
        global::System.Threading.Tasks.Task AssignDevicesNetworkPolicyAsync(XiqAssignDevicesNetworkPolicyRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task RevokeDevicesLocationAsync(XiqDeviceFilter body);
        global::System.Threading.Tasks.Task RevokeDevicesLocationAsync(XiqDeviceFilter body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Like QueryDevicesNetworkPolicyAsync, this returns a string-keyed dictionary of
        /// XiqDeviceLocation for the devices matched by the filter.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, XiqDeviceLocation>> QueryDevicesLocationAsync(XiqDeviceFilter body);
        global::System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, XiqDeviceLocation>> QueryDevicesLocationAsync(XiqDeviceFilter body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task AssignDevicesLocationAsync(XiqAssignDevicesLocationRequest body);
        global::System.Threading.Tasks.Task AssignDevicesLocationAsync(XiqAssignDevicesLocationRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Country codes are assigned in bulk through a request model; ValidateCountryCodeAsync
        /// checks an int code and returns bool, and GetCountryListAsync returns the unpaged
        /// XiqCountry list.
        /// </summary>
        global::System.Threading.Tasks.Task AssignDevicesCountryCodeAsync(XiqAssignDevicesCountryCodeRequest body);
        global::System.Threading.Tasks.Task AssignDevicesCountryCodeAsync(XiqAssignDevicesCountryCodeRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task ChangeStatusToUnmanageAsync(XiqDeviceFilter body);
        global::System.Threading.Tasks.Task ChangeStatusToUnmanageAsync(XiqDeviceFilter body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Bulk reboot by filter returns nothing, while the single-device RebootDeviceAsync takes
        /// an id.
        /// </summary>
        global::System.Threading.Tasks.Task RebootDevicesAsync(XiqDeviceFilter body);
        global::System.Threading.Tasks.Task RebootDevicesAsync(XiqDeviceFilter body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// OnboardDevicesAsync returns nothing, whereas AdvancedOnboardDevicesAsync takes a
        /// nullable async flag and returns XiqAdvancedOnboardDeviceResponse.
        /// </summary>
        global::System.Threading.Tasks.Task OnboardDevicesAsync(XiqOnboardDeviceRequest body);
        global::System.Threading.Tasks.Task OnboardDevicesAsync(XiqOnboardDeviceRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task ChangeStatusToManageAsync(XiqDeviceFilter body);
        global::System.Threading.Tasks.Task ChangeStatusToManageAsync(XiqDeviceFilter body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Bulk delete by filter; the single-device form is DeleteDeviceAsync with an id.
        /// </summary>
        global::System.Threading.Tasks.Task DeleteDevicesAsync(XiqDeviceFilter body);
        global::System.Threading.Tasks.Task DeleteDevicesAsync(XiqDeviceFilter body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Multi-device CLI takes the nullable async flag before the request body, the reverse of
        /// most methods here, where the body comes last.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqSendCliResponse> SendCliToDevicesAsync(bool? async, XiqSendCliRequest body);
        global::System.Threading.Tasks.Task<XiqSendCliResponse> SendCliToDevicesAsync(bool? async, XiqSendCliRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqAdvancedOnboardDeviceResponse> AdvancedOnboardDevicesAsync(bool? async, XiqAdvancedOnboardDeviceRequest body);
        global::System.Threading.Tasks.Task<XiqAdvancedOnboardDeviceResponse> AdvancedOnboardDevicesAsync(bool? async, XiqAdvancedOnboardDeviceRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// A deployment returns XiqDeploymentResponse; GetDeployStatusAsync and
        /// GetDeployOverviewAsync read the status afterwards.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqDeploymentResponse> DeployConfigAsync(XiqDeploymentRequest body);
        global::System.Threading.Tasks.Task<XiqDeploymentResponse> DeployConfigAsync(XiqDeploymentRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Classification rules page here; the create returns the new XiqClassificationRule.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqClassificationRule> ListClassificationRulesAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqClassificationRule> ListClassificationRulesAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqClassificationRule> CreateClassificationRuleAsync(XiqCreateClassificationRuleRequest body);
        global::System.Threading.Tasks.Task<XiqClassificationRule> CreateClassificationRuleAsync(XiqCreateClassificationRuleRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Cloud config groups page here; the create returns the new XiqCloudConfigGroup.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqCloudConfigGroup> ListCloudConfigGroupsAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqCloudConfigGroup> ListCloudConfigGroupsAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqCloudConfigGroup> CreateCloudConfigGroupAsync(XiqCreateCloudConfigGroupRequest body);
        global::System.Threading.Tasks.Task<XiqCloudConfigGroup> CreateCloudConfigGroupAsync(XiqCreateCloudConfigGroupRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Permission checks return a structured XiqCheckPermissionResponse, while
        /// ListPermissionsAsync returns a plain string.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqCheckPermissionResponse> CheckPermissionsAsync(XiqCheckPermissionRequest body);
        global::System.Threading.Tasks.Task<XiqCheckPermissionResponse> CheckPermissionsAsync(XiqCheckPermissionRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Token generation returns XiqGenerateApiTokenResponse; ValidateApiTokenAsync takes the
        /// token as a raw string body and returns nothing, so its outcome is known only from
        /// completion or fault.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqGenerateApiTokenResponse> GenerateApiTokenAsync(XiqGenerateApiTokenRequest body);
        global::System.Threading.Tasks.Task<XiqGenerateApiTokenResponse> GenerateApiTokenAsync(XiqGenerateApiTokenRequest body, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task ValidateApiTokenAsync(string body);
        global::System.Threading.Tasks.Task ValidateApiTokenAsync(string body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The alert report requires startTime and endTime as longs and starts with them, unlike
        /// ListAlertsAsync, which puts page and limit first; the many optional filters are nullable
        /// or sequences, so positional calls are easy to misalign.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqAlertReport> CreateAlertReportAsync(long startTime, long endTime, System.Collections.Generic.IEnumerable<long> severityIds, System.Collections.Generic.IEnumerable<long> categoryIds, System.Collections.Generic.IEnumerable<long> messageMetadataIds, bool? acknowledged, long? siteId, int? timeZoneOffset, string keyword, XiqAlertSortField? sortField, XiqSortOrder? order, bool? async);
        global::System.Threading.Tasks.Task<XiqAlertReport> CreateAlertReportAsync(long startTime, long endTime, System.Collections.Generic.IEnumerable<long> severityIds, System.Collections.Generic.IEnumerable<long> categoryIds, System.Collections.Generic.IEnumerable<long> messageMetadataIds, bool? acknowledged, long? siteId, int? timeZoneOffset, string keyword, XiqAlertSortField? sortField, XiqSortOrder? order, bool? async, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Acknowledgement takes a request model and returns nothing.
        /// </summary>
        global::System.Threading.Tasks.Task AcknowledgeAlertsAsync(XiqAcknowledgeAlertsRequest body);
        global::System.Threading.Tasks.Task AcknowledgeAlertsAsync(XiqAcknowledgeAlertsRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Alert webhook subscriptions are returned unpaged; the create returns the new
        /// XiqAlertWebhookSubscription.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqAlertWebhookSubscription>> ListAlertWebhookSubscriptionsAsync();
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqAlertWebhookSubscription>> ListAlertWebhookSubscriptionsAsync(global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqAlertWebhookSubscription> CreateAlertWebhookSubscriptionAsync(XiqCreateAlertWebhookSubscriptionRequest body);
        global::System.Threading.Tasks.Task<XiqAlertWebhookSubscription> CreateAlertWebhookSubscriptionAsync(XiqCreateAlertWebhookSubscriptionRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The bulk delete takes the nullable async flag first and returns
        /// XiqDeleteBulkAlertSubscriptionWebhookResponse; the email bulk delete takes the same
        /// XiqDeleteBulkAlertSubscriptionRequest but returns a different response type.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqDeleteBulkAlertSubscriptionWebhookResponse> DeleteBulkAlertSubscriptionWebhookAsync(bool? async, XiqDeleteBulkAlertSubscriptionRequest body);
        global::System.Threading.Tasks.Task<XiqDeleteBulkAlertSubscriptionWebhookResponse> DeleteBulkAlertSubscriptionWebhookAsync(bool? async, XiqDeleteBulkAlertSubscriptionRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Email subscriptions are listed unpaged; the create returns the new
        /// XiqAlertEmailSubscription.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqAlertEmailSubscription>> ListAlertEmailSubscriptionsAsync();
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqAlertEmailSubscription>> ListAlertEmailSubscriptionsAsync(global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqAlertEmailSubscription> CreateAlertEmailSubscriptionAsync(XiqCreateAlertEmailSubscriptionRequest body);
        global::System.Threading.Tasks.Task<XiqAlertEmailSubscription> CreateAlertEmailSubscriptionAsync(XiqCreateAlertEmailSubscriptionRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Verification takes the subscription's long id and returns nothing.
        /// </summary>
        global::System.Threading.Tasks.Task VerifySubscriptionEmailAsync(long id);
        global::System.Threading.Tasks.Task VerifySubscriptionEmailAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqDeleteBulkAlertSubscriptionEmailResponse> DeleteBulkAlertSubscriptionEmailAsync(bool? async, XiqDeleteBulkAlertSubscriptionRequest body);
        global::System.Threading.Tasks.Task<XiqDeleteBulkAlertSubscriptionEmailResponse> DeleteBulkAlertSubscriptionEmailAsync(bool? async, XiqDeleteBulkAlertSubscriptionRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Both filters are optional: keyword is a string and policyType a nullable enum.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqListAlertPolicies> ListAlertPoliciesAsync(string keyword, XiqAlertPolicyType? policyType);
        global::System.Threading.Tasks.Task<XiqListAlertPolicies> ListAlertPoliciesAsync(string keyword, XiqAlertPolicyType? policyType, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqAlertPolicy> CreateAlertPolicyAsync(XiqAlertPolicyFilter body);
        global::System.Threading.Tasks.Task<XiqAlertPolicy> CreateAlertPolicyAsync(XiqAlertPolicyFilter body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Enable and disable both take policyId and ruleId and return the updated XiqAlertRule.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqAlertRule> EnableAlertRuleAsync(long policyId, long ruleId);
        global::System.Threading.Tasks.Task<XiqAlertRule> EnableAlertRuleAsync(long policyId, long ruleId, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqAlertRule> DisableAlertRuleAsync(long policyId, long ruleId);
        global::System.Threading.Tasks.Task<XiqAlertRule> DisableAlertRuleAsync(long policyId, long ruleId, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The backup call takes no arguments and returns nothing.
        /// </summary>
        global::System.Threading.Tasks.Task BackupViqAsync();
        global::System.Threading.Tasks.Task BackupViqAsync(global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The id is a nullable long, so null is accepted; the result is XiqLoginResponse, the same
        /// type LoginAsync returns.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqLoginResponse> SwitchAccountAsync(long? id);
        global::System.Threading.Tasks.Task<XiqLoginResponse> SwitchAccountAsync(long? id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// VLAN profiles are read, deleted and updated by id; the update returns the XiqVlanProfile
        /// it produced.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqVlanProfile> GetVlanProfileAsync(long id);
        global::System.Threading.Tasks.Task<XiqVlanProfile> GetVlanProfileAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteVlanProfileAsync(long id);
        global::System.Threading.Tasks.Task DeleteVlanProfileAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqVlanProfile> UpdateVlanProfileAsync(long id, XiqUpdateVlanProfileRequest body);
        global::System.Threading.Tasks.Task<XiqVlanProfile> UpdateVlanProfileAsync(long id, XiqUpdateVlanProfileRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Users are read, deleted and updated by id; the update returns the XiqUser it produced,
        /// the same type GetCurrentUserAsync returns.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqUser> GetUserAsync(long id);
        global::System.Threading.Tasks.Task<XiqUser> GetUserAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteUserAsync(long id);
        global::System.Threading.Tasks.Task DeleteUserAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqUser> UpdateUserAsync(long id, XiqUpdateUserRequest body);
        global::System.Threading.Tasks.Task<XiqUser> UpdateUserAsync(long id, XiqUpdateUserRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The external user update returns nothing, unlike the user update above, so
        /// GetExternalUserAsync is how to read the result.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqExternalUser> GetExternalUserAsync(long id);
        global::System.Threading.Tasks.Task<XiqExternalUser> GetExternalUserAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task RevokeExternalUserAsync(long id);
        global::System.Threading.Tasks.Task RevokeExternalUserAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task UpdateExternalUserAsync(long id, XiqUpdateExternalUserRequest body);
        global::System.Threading.Tasks.Task UpdateExternalUserAsync(long id, XiqUpdateExternalUserRequest body, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Takes no id: the user is whichever one the call resolves to, and the result is the same
        /// XiqUser type as GetUserAsync.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqUser> GetCurrentUserAsync();
        global::System.Threading.Tasks.Task<XiqUser> GetCurrentUserAsync(global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// SSIDs page here without filters; ListSsidsByNetworkPolicyAsync narrows the list by a
        /// policy id.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqSsid> ListSsidsAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqSsid> ListSsidsAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// SMS and email templates are filtered by the same nullable XiqPasswordType and both
        /// return unpaged lists.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqSmsTemplate>> ListSmsTemplatesAsync(XiqPasswordType? passwordType);
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqSmsTemplate>> ListSmsTemplatesAsync(XiqPasswordType? passwordType, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// ListInternalRadiusDevicesAsync and ListRadiusProxyDevicesAsync return the same
        /// PagedXiqInternalRadiusDevice type, so one page handler serves both.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqInternalRadiusDevice> ListInternalRadiusDevicesAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqInternalRadiusDevice> ListInternalRadiusDevicesAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<PagedXiqInternalRadiusDevice> ListRadiusProxyDevicesAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqInternalRadiusDevice> ListRadiusProxyDevicesAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The field selection uses the same XiqPacketCaptureField type as ListPacketCapturesAsync.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqPacketCapture> GetPacketCaptureAsync(long id, System.Collections.Generic.IEnumerable<XiqPacketCaptureField> fields);
        global::System.Threading.Tasks.Task<XiqPacketCapture> GetPacketCaptureAsync(long id, System.Collections.Generic.IEnumerable<XiqPacketCaptureField> fields, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeletePacketCaptureAsync(long id);
        global::System.Threading.Tasks.Task DeletePacketCaptureAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The file is addressed by a string cloudFileUrl rather than a capture id, and comes back
        /// as a list of byte arrays rather than a FileResponse.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<byte[]>> GetPacketCaptureFileAsync(string cloudFileUrl);
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<byte[]>> GetPacketCaptureFileAsync(string cloudFileUrl, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqOperationObject> GetOperationAsync(string operationId);
        global::System.Threading.Tasks.Task<XiqOperationObject> GetOperationAsync(string operationId, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteOperationAsync(string operationId);
        global::System.Threading.Tasks.Task DeleteOperationAsync(string operationId, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The policy id comes first, then the nullable page and limit.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqSsid> ListSsidsByNetworkPolicyAsync(long id, int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqSsid> ListSsidsByNetworkPolicyAsync(long id, int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// SMS logs filter by phone number and nullable time bounds; email and credential logs take
        /// the same shape with a username instead.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqSmsLog> ListSmsLogsAsync(int? page, int? limit, string phoneNumber, long? startTime, long? endTime);
        global::System.Threading.Tasks.Task<PagedXiqSmsLog> ListSmsLogsAsync(int? page, int? limit, string phoneNumber, long? startTime, long? endTime, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<PagedXiqEmailLog> ListEmailLogsAsync(int? page, int? limit, string username, long? startTime, long? endTime);
        global::System.Threading.Tasks.Task<PagedXiqEmailLog> ListEmailLogsAsync(int? page, int? limit, string username, long? startTime, long? endTime, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<PagedXiqCredentialLog> ListCredentialLogsAsync(int? page, int? limit, string username, long? startTime, long? endTime);
        global::System.Threading.Tasks.Task<PagedXiqCredentialLog> ListCredentialLogsAsync(int? page, int? limit, string username, long? startTime, long? endTime, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Authentication and accounting logs take the same parameters: username, callingStationId
        /// and nullable time bounds.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqAuthLog> ListAuthLogsAsync(int? page, int? limit, string username, string callingStationId, long? startTime, long? endTime);
        global::System.Threading.Tasks.Task<PagedXiqAuthLog> ListAuthLogsAsync(int? page, int? limit, string username, string callingStationId, long? startTime, long? endTime, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Here startTime and endTime are required longs, unlike AuditLogsReportAsync, where they
        /// are nullable.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqAuditLog> ListAuditLogsAsync(int? page, int? limit, XiqAuditLogSortField? sortField, XiqSortOrder? sortOrder, System.Collections.Generic.IEnumerable<XiqAuditLogCategory> categories, string username, long startTime, long endTime, string keyword);
        global::System.Threading.Tasks.Task<PagedXiqAuditLog> ListAuditLogsAsync(int? page, int? limit, XiqAuditLogSortField? sortField, XiqSortOrder? sortOrder, System.Collections.Generic.IEnumerable<XiqAuditLogCategory> categories, string username, long startTime, long endTime, string keyword, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The report is fetched by long id and returned as a list of byte arrays.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<byte[]>> DownloadAuditLogsReportAsync(long id);
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<byte[]>> DownloadAuditLogsReportAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<PagedXiqAccountingLog> ListAccountingLogsAsync(int? page, int? limit, string username, string callingStationId, long? startTime, long? endTime);
        global::System.Threading.Tasks.Task<PagedXiqAccountingLog> ListAccountingLogsAsync(int? page, int? limit, string username, string callingStationId, long? startTime, long? endTime, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The tree is returned as an unpaged list; parentId and expandChildren are both nullable.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqLocation>> GetLocationTreeAsync(long? parentId, bool? expandChildren);
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqLocation>> GetLocationTreeAsync(long? parentId, bool? expandChildren, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Maps and devices under a location are paged and share the same parameter shape: page,
        /// limit, a nullable locationId and a nullable expandChildren flag.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqLocationTreeMap> GetLocationMapsListAsync(int? page, int? limit, long? locationId, bool? expandChildren);
        global::System.Threading.Tasks.Task<PagedXiqLocationTreeMap> GetLocationMapsListAsync(int? page, int? limit, long? locationId, bool? expandChildren, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<PagedXiqLocationTreeDevice> GetLocationDevicesListAsync(int? page, int? limit, long? locationId, bool? expandChildren);
        global::System.Threading.Tasks.Task<PagedXiqLocationTreeDevice> GetLocationDevicesListAsync(int? page, int? limit, long? locationId, bool? expandChildren, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// addressType is a non-nullable AddressType, so it must always be supplied; the result is
        /// unpaged.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqL3AddressProfile>> ListL3AddressProfilesAsync(AddressType addressType);
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqL3AddressProfile>> ListL3AddressProfilesAsync(AddressType addressType, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The status read takes no arguments.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqHiqStatus> GetHiqStatusAsync();
        global::System.Threading.Tasks.Task<XiqHiqStatus> GetHiqStatusAsync(global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// All three arguments are required; floorId and parentId are both longs and can be swapped
        /// without a compile error. The result type is EssentialsElocLastKnownLocation.
        /// </summary>
        global::System.Threading.Tasks.Task<EssentialsElocLastKnownLocation> GetClientLastLocationAsync(string clientMac, long floorId, long parentId);
        global::System.Threading.Tasks.Task<EssentialsElocLastKnownLocation> GetClientLastLocationAsync(string clientMac, long floorId, long parentId, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqEmailTemplate>> ListEmailTemplatesAsync(XiqPasswordType? passwordType);
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqEmailTemplate>> ListEmailTemplatesAsync(XiqPasswordType? passwordType, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The device list takes both a single nullable locationId and a sequence of locationIds,
        /// plus many other filters; with this many positional parameters, named arguments keep
        /// calls correct.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqDevice> ListDevicesAsync(int? page, int? limit, long? locationId, bool? connected, System.Collections.Generic.IEnumerable<XiqDeviceAdminState> adminStates, System.Collections.Generic.IEnumerable<string> macAddresses, System.Collections.Generic.IEnumerable<string> sns, System.Collections.Generic.IEnumerable<string> hostnames, XiqDeviceSortField? sortField, XiqSortOrder? order, System.Collections.Generic.IEnumerable<XiqDeviceView> views, System.Collections.Generic.IEnumerable<XiqDeviceField> fields, System.Collections.Generic.IEnumerable<XiqDeviceType> deviceTypes, XiqDeviceNullField? nullField, System.Collections.Generic.IEnumerable<long> locationIds, bool? async, bool? configMismatch);
        global::System.Threading.Tasks.Task<PagedXiqDevice> ListDevicesAsync(int? page, int? limit, long? locationId, bool? connected, System.Collections.Generic.IEnumerable<XiqDeviceAdminState> adminStates, System.Collections.Generic.IEnumerable<string> macAddresses, System.Collections.Generic.IEnumerable<string> sns, System.Collections.Generic.IEnumerable<string> hostnames, XiqDeviceSortField? sortField, XiqSortOrder? order, System.Collections.Generic.IEnumerable<XiqDeviceView> views, System.Collections.Generic.IEnumerable<XiqDeviceField> fields, System.Collections.Generic.IEnumerable<XiqDeviceType> deviceTypes, XiqDeviceNullField? nullField, System.Collections.Generic.IEnumerable<long> locationIds, bool? async, bool? configMismatch, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Views and fields narrow the returned XiqDevice, using the same XiqDeviceView and
        /// XiqDeviceField types as ListDevicesAsync.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqDevice> GetDeviceAsync(long id, System.Collections.Generic.IEnumerable<XiqDeviceView> views, System.Collections.Generic.IEnumerable<XiqDeviceField> fields);
        global::System.Threading.Tasks.Task<XiqDevice> GetDeviceAsync(long id, System.Collections.Generic.IEnumerable<XiqDeviceView> views, System.Collections.Generic.IEnumerable<XiqDeviceField> fields, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task DeleteDeviceAsync(long id);
        global::System.Threading.Tasks.Task DeleteDeviceAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The result is a string-keyed dictionary of XiqDeviceLevelSsidStatus for one device id.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, XiqDeviceLevelSsidStatus>> GetDeviceLevelSsidStatusAsync(long id);
        global::System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, XiqDeviceLevelSsidStatus>> GetDeviceLevelSsidStatusAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The time bounds are required longs, and the result is an unpaged list of
        /// XiqDeviceWifiInterface.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqDeviceWifiInterface>> GetDeviceWifiInterfaceAsync(long id, long startTime, long endTime);
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqDeviceWifiInterface>> GetDeviceWifiInterfaceAsync(long id, long startTime, long endTime, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The installation report is fetched by device id.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqDeviceInstallationReport> GetXiqDeviceInstallationReportAsync(long id);
        global::System.Threading.Tasks.Task<XiqDeviceInstallationReport> GetXiqDeviceInstallationReportAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqDeviceIbeacon> GetDeviceIbeaconAsync(long id);
        global::System.Threading.Tasks.Task<XiqDeviceIbeacon> GetDeviceIbeaconAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The id, both time bounds and interval are all required longs, so none can be left unset.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqDeviceCpuMemoryUsage>> GetDeviceCpuMemoryHistoryAsync(long id, long startTime, long endTime, long interval);
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqDeviceCpuMemoryUsage>> GetDeviceCpuMemoryHistoryAsync(long id, long startTime, long endTime, long interval, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Returns FileResponse, the NSwag type that wraps the response stream and is disposable,
        /// so the caller must dispose it after reading.
        /// </summary>
        global::System.Threading.Tasks.Task<FileResponse> DownloadDeviceGalleryImageAsync(long id, string imageName);
        global::System.Threading.Tasks.Task<FileResponse> DownloadDeviceGalleryImageAsync(long id, string imageName, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Here startTime and endTime are required, while page and limit are nullable.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqDeviceAlarm> ListDeviceAlarmAsync(long id, int? page, int? limit, long startTime, long endTime);
        global::System.Threading.Tasks.Task<PagedXiqDeviceAlarm> ListDeviceAlarmAsync(long id, int? page, int? limit, long startTime, long endTime, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The locationId is nullable, so null is accepted.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqDeviceStats> GetDeviceStatsAsync(long? locationId);
        global::System.Threading.Tasks.Task<XiqDeviceStats> GetDeviceStatsAsync(long? locationId, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Device ids come as a sequence, with a nullable flag for disabled radios.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqRadioEntity> ListDevicesRadioInformationAsync(int? page, int? limit, System.Collections.Generic.IEnumerable<long> deviceIds, bool? includeDisabledRadio);
        global::System.Threading.Tasks.Task<PagedXiqRadioEntity> ListDevicesRadioInformationAsync(int? page, int? limit, System.Collections.Generic.IEnumerable<long> deviceIds, bool? includeDisabledRadio, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Devices for a policy are paged by policyId.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqDevice> ListDevicesByNetworkPolicyAsync(long policyId, int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqDevice> ListDevicesByNetworkPolicyAsync(long policyId, int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Makes and models filter as sequences of XiqDigitalTwinMake and XiqDigitalTwinModel.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqDigitalTwinProducts> ListDigitalTwinProductsAsync(int? page, int? limit, System.Collections.Generic.IEnumerable<XiqDigitalTwinMake> makes, System.Collections.Generic.IEnumerable<XiqDigitalTwinModel> models);
        global::System.Threading.Tasks.Task<PagedXiqDigitalTwinProducts> ListDigitalTwinProductsAsync(int? page, int? limit, System.Collections.Generic.IEnumerable<XiqDigitalTwinMake> makes, System.Collections.Generic.IEnumerable<XiqDigitalTwinModel> models, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Device ids go in as longs, but the result is keyed by string.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, XiqDeploymentStatus>> GetDeployStatusAsync(System.Collections.Generic.IEnumerable<long> deviceIds);
        global::System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, XiqDeploymentStatus>> GetDeployStatusAsync(System.Collections.Generic.IEnumerable<long> deviceIds, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The overview takes no arguments.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqDeploymentOverview> GetDeployOverviewAsync();
        global::System.Threading.Tasks.Task<XiqDeploymentOverview> GetDeployOverviewAsync(global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Captive web portals page with nullable page and limit.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqCwp> ListCaptiveWebPortalsAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqCwp> ListCaptiveWebPortalsAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The country list is unpaged and takes no arguments.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqCountry>> GetCountryListAsync();
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqCountry>> GetCountryListAsync(global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<bool> ValidateCountryCodeAsync(int countryCode);
        global::System.Threading.Tasks.Task<bool> ValidateCountryCodeAsync(int countryCode, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// viewType is a required XiqWirelessViewsListType.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqWirelessViewsTypeResponse> GetWirelessViewsAsync(XiqWirelessViewsListType viewType);
        global::System.Threading.Tasks.Task<XiqWirelessViewsTypeResponse> GetWirelessViewsAsync(XiqWirelessViewsListType viewType, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Time to connect, quality index, performance and apps share one parameter list: a
        /// required view type and time bounds, then viewId, a nullable forensic bucket, and
        /// locationId and locationType as strings.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqWirelessTimeToConnectResponse> GetWirelessTimeToConnectAsync(XiqConnectivityExperienceViewType viewType, long startTime, long endTime, string viewId, XiqForensicBucket? forensicBucket, string locationId, string locationType);
        global::System.Threading.Tasks.Task<XiqWirelessTimeToConnectResponse> GetWirelessTimeToConnectAsync(XiqConnectivityExperienceViewType viewType, long startTime, long endTime, string viewId, XiqForensicBucket? forensicBucket, string locationId, string locationType, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqWirelessQualityIndexResponse> GetWirelessQualityIndexAsync(XiqConnectivityExperienceViewType viewType, long startTime, long endTime, string viewId, XiqForensicBucket? forensicBucket, string locationId, string locationType);
        global::System.Threading.Tasks.Task<XiqWirelessQualityIndexResponse> GetWirelessQualityIndexAsync(XiqConnectivityExperienceViewType viewType, long startTime, long endTime, string viewId, XiqForensicBucket? forensicBucket, string locationId, string locationType, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqWirelessConnectivityPerformanceResponse> GetWirelessPerformanceAsync(XiqConnectivityExperienceViewType viewType, long startTime, long endTime, string viewId, XiqForensicBucket? forensicBucket, string locationId, string locationType);
        global::System.Threading.Tasks.Task<XiqWirelessConnectivityPerformanceResponse> GetWirelessPerformanceAsync(XiqConnectivityExperienceViewType viewType, long startTime, long endTime, string viewId, XiqForensicBucket? forensicBucket, string locationId, string locationType, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The by-location variants take locationId as a string first, then ssid and osType, then
        /// required time bounds and a nullable forensic bucket.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqWirelessTimeToConnectResponse> GetWirelessTimeToConnectByLocationAsync(string locationId, string ssid, string osType, long startTime, long endTime, XiqForensicBucket? forensicBucket);
        global::System.Threading.Tasks.Task<XiqWirelessTimeToConnectResponse> GetWirelessTimeToConnectByLocationAsync(string locationId, string ssid, string osType, long startTime, long endTime, XiqForensicBucket? forensicBucket, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// This returns XiqWirelessQualityIndexByLocationResponse, a different type from
        /// GetWirelessQualityIndexAsync, though the time-to-connect and performance by-location
        /// variants reuse their non-location response types.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqWirelessQualityIndexByLocationResponse> GetWirelessQualityIndexByLocationAsync(string locationId, string ssid, string osType, long startTime, long endTime, XiqForensicBucket? forensicBucket);
        global::System.Threading.Tasks.Task<XiqWirelessQualityIndexByLocationResponse> GetWirelessQualityIndexByLocationAsync(string locationId, string ssid, string osType, long startTime, long endTime, XiqForensicBucket? forensicBucket, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqWirelessConnectivityPerformanceResponse> GetWirelessPerformanceByLocationAsync(string locationId, string ssid, string osType, long startTime, long endTime, XiqForensicBucket? forensicBucket);
        global::System.Threading.Tasks.Task<XiqWirelessConnectivityPerformanceResponse> GetWirelessPerformanceByLocationAsync(string locationId, string ssid, string osType, long startTime, long endTime, XiqForensicBucket? forensicBucket, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// scoreType is a required XiqCopilotWirelessEventsScoreType placed after the nullable sort
        /// parameters, so positional calls have to supply it there.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqCopilotWirelessEvent> GetWirelessEventsByLocationAsync(int? page, int? limit, long startTime, long endTime, XiqCopilotEventsWirelessSortField? sortField, XiqSortOrder? sortOrder, XiqCopilotWirelessEventsScoreType scoreType, XiqForensicBucket? forensicBucket, string searchKey, string locationId, long? timestamp, string ssid, string osType);
        global::System.Threading.Tasks.Task<PagedXiqCopilotWirelessEvent> GetWirelessEventsByLocationAsync(int? page, int? limit, long startTime, long endTime, XiqCopilotEventsWirelessSortField? sortField, XiqSortOrder? sortOrder, XiqCopilotWirelessEventsScoreType scoreType, XiqForensicBucket? forensicBucket, string searchKey, string locationId, long? timestamp, string ssid, string osType, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The view type comes first, then nullable page and limit, then required time bounds.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqConnectivityExperienceData> GetWirelessConnectivityExperienceAsync(XiqConnectivityExperienceViewType viewType, int? page, int? limit, long startTime, long endTime, XiqSortField? sortField, XiqSortOrder? sortOrder);
        global::System.Threading.Tasks.Task<PagedXiqConnectivityExperienceData> GetWirelessConnectivityExperienceAsync(XiqConnectivityExperienceViewType viewType, int? page, int? limit, long startTime, long endTime, XiqSortField? sortField, XiqSortOrder? sortOrder, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// This event list adds viewId and locationType to the by-location form and drops ssid and
        /// osType.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqCopilotWirelessEvent> GetWirelessEventsAsync(XiqConnectivityExperienceViewType viewType, int? page, int? limit, long startTime, long endTime, XiqCopilotEventsWirelessSortField? sortField, XiqSortOrder? sortOrder, string viewId, XiqCopilotWirelessEventsScoreType scoreType, XiqForensicBucket? forensicBucket, string searchKey, string locationId, string locationType, long? timestamp);
        global::System.Threading.Tasks.Task<PagedXiqCopilotWirelessEvent> GetWirelessEventsAsync(XiqConnectivityExperienceViewType viewType, int? page, int? limit, long startTime, long endTime, XiqCopilotEventsWirelessSortField? sortField, XiqSortOrder? sortOrder, string viewId, XiqCopilotWirelessEventsScoreType scoreType, XiqForensicBucket? forensicBucket, string searchKey, string locationId, string locationType, long? timestamp, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqWirelessAppsResponse> GetWirelessAppsAsync(XiqConnectivityExperienceViewType viewType, long startTime, long endTime, string viewId, XiqForensicBucket? forensicBucket, string locationId, string locationType);
        global::System.Threading.Tasks.Task<XiqWirelessAppsResponse> GetWirelessAppsAsync(XiqConnectivityExperienceViewType viewType, long startTime, long endTime, string viewId, XiqForensicBucket? forensicBucket, string locationId, string locationType, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// In this wired call viewType and forensicBucket are both nullable.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqWiredQualityIndexResponse> GetWiredQualityIndexAsync(XiqWiredViewType? viewType, long startTime, long endTime, string viewId, XiqForensicBucket? forensicBucket);
        global::System.Threading.Tasks.Task<XiqWiredQualityIndexResponse> GetWiredQualityIndexAsync(XiqWiredViewType? viewType, long startTime, long endTime, string viewId, XiqForensicBucket? forensicBucket, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Here viewType is nullable but forensicBucket is required; GetWiredHardwareAsync below
        /// requires both.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqWiredHardwareByLocationResponse> GetWiredHardwareByLocationAsync(XiqWiredViewType? viewType, long startTime, long endTime, string viewId, XiqForensicBucket forensicBucket);
        global::System.Threading.Tasks.Task<XiqWiredHardwareByLocationResponse> GetWiredHardwareByLocationAsync(XiqWiredViewType? viewType, long startTime, long endTime, string viewId, XiqForensicBucket forensicBucket, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqWiredHardwareResponse> GetWiredHardwareAsync(XiqWiredViewType viewType, long startTime, long endTime, string viewId, XiqForensicBucket forensicBucket);
        global::System.Threading.Tasks.Task<XiqWiredHardwareResponse> GetWiredHardwareAsync(XiqWiredViewType viewType, long startTime, long endTime, string viewId, XiqForensicBucket forensicBucket, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The wired form puts the time bounds before page and limit, the reverse of the wireless
        /// connectivity experience call.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqConnectivityExperienceData> GetWiredConnectivityExperienceAsync(XiqWiredViewType viewType, long startTime, long endTime, int? page, int? limit, XiqSortField? sortField, XiqSortOrder? sortOrder);
        global::System.Threading.Tasks.Task<PagedXiqConnectivityExperienceData> GetWiredConnectivityExperienceAsync(XiqWiredViewType viewType, long startTime, long endTime, int? page, int? limit, XiqSortField? sortField, XiqSortOrder? sortOrder, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The sort field is named sortBy here, and locationType comes before locationId, the
        /// reverse of the wireless event calls; both are strings, so a positional swap compiles
        /// silently.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqWiredEventEntity> GetWiredEventsAsync(XiqWiredViewType viewType, long startTime, long endTime, int? page, int? limit, XiqCopilotEventsWiredSortField? sortBy, XiqSortOrder? sortOrder, string viewId, XiqForensicBucket forensicBucket, XiqCopilotWiredEventsScoreType scoreType, string searchKey, string locationType, string locationId, long? timestamp);
        global::System.Threading.Tasks.Task<PagedXiqWiredEventEntity> GetWiredEventsAsync(XiqWiredViewType viewType, long startTime, long endTime, int? page, int? limit, XiqCopilotEventsWiredSortField? sortBy, XiqSortOrder? sortOrder, string viewId, XiqForensicBucket forensicBucket, XiqCopilotWiredEventsScoreType scoreType, string searchKey, string locationType, string locationId, long? timestamp, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Here locationId is a nullable long, while the wireless calls take it as a string.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqConnectivityExperienceData> GetConnectivityDetailsByLocationsAsync(long startTime, long endTime, int? page, int? limit, XiqSortField? sortField, XiqSortOrder? sortOrder, long? locationId, string searchKey, XiqClientType? clientType);
        global::System.Threading.Tasks.Task<PagedXiqConnectivityExperienceData> GetConnectivityDetailsByLocationsAsync(long startTime, long endTime, int? page, int? limit, XiqSortField? sortField, XiqSortOrder? sortOrder, long? locationId, string searchKey, XiqClientType? clientType, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The overview takes no arguments.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqAssuranceScansOverviewResponse> GetAssuranceScansOverviewDataAsync();
        global::System.Threading.Tasks.Task<XiqAssuranceScansOverviewResponse> GetAssuranceScansOverviewDataAsync(global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The anomaly statistics calls take a string anomalyId, unlike the long ids used for most
        /// entities here.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqWifiEfficiencyStatsResponse> GetWifiEfficiencyStatsAsync(string anomalyId);
        global::System.Threading.Tasks.Task<XiqWifiEfficiencyStatsResponse> GetWifiEfficiencyStatsAsync(string anomalyId, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The client list takes a device id, an int channel and a required timestamp; the capacity
        /// client list below takes the same three.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqWifiEfficiencyClientListResponse> GetWifiEfficiencyClientListAsync(long deviceId, int channel, long timestamp);
        global::System.Threading.Tasks.Task<XiqWifiEfficiencyClientListResponse> GetWifiEfficiencyClientListAsync(long deviceId, int channel, long timestamp, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqWifiCapacityStatsResponse> GetWifiCapacityStatsAsync(string anomalyId);
        global::System.Threading.Tasks.Task<XiqWifiCapacityStatsResponse> GetWifiCapacityStatsAsync(string anomalyId, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqWifiCapacityClientListResponse> GetWifiCapacityClientListAsync(long deviceId, int channel, long timestamp);
        global::System.Threading.Tasks.Task<XiqWifiCapacityClientListResponse> GetWifiCapacityClientListAsync(long deviceId, int channel, long timestamp, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The report returns a disposable FileResponse; fileType is a free string and offsetTime a
        /// nullable int.
        /// </summary>
        global::System.Threading.Tasks.Task<FileResponse> GetAnomaliesReportAsync(long startTime, long endTime, XiqAnomalyType? anomalyType, long? buildingId, XiqAnomalySeverity? severity, bool? excludeMuted, XiqAnomalySortField? sortField, XiqSortOrder? sortOrder, string searchKey, string fileType, int? offsetTime);
        global::System.Threading.Tasks.Task<FileResponse> GetAnomaliesReportAsync(long startTime, long endTime, XiqAnomalyType? anomalyType, long? buildingId, XiqAnomalySeverity? severity, bool? excludeMuted, XiqAnomalySortField? sortField, XiqSortOrder? sortOrder, string searchKey, string fileType, int? offsetTime, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqPortEfficiencyStatsResponse> GetPortEfficiencyStatsAsync(string anomalyId);
        global::System.Threading.Tasks.Task<XiqPortEfficiencyStatsResponse> GetPortEfficiencyStatsAsync(string anomalyId, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqPortEfficiencySpeedDuplexStatsResponse> GetPortEfficiencySpeedDuplexStatsAsync(string anomalyId);
        global::System.Threading.Tasks.Task<XiqPortEfficiencySpeedDuplexStatsResponse> GetPortEfficiencySpeedDuplexStatsAsync(string anomalyId, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqPoeFlappingStatsResponse> GetPoeFlappingStatsAsync(string anomalyId);
        global::System.Threading.Tasks.Task<XiqPoeFlappingStatsResponse> GetPoeFlappingStatsAsync(string anomalyId, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Notifications take no arguments.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqAnomaliesNotificationsResponse> GetAnomaliesNotificationsAsync();
        global::System.Threading.Tasks.Task<XiqAnomaliesNotificationsResponse> GetAnomaliesNotificationsAsync(global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// All filters are optional: anomalyType, page, limit, sort field and order, and
        /// excludeMuted are nullable.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqCopilotPagedXiqAnomalyLocationEntity> ListAnomalyLocationsAsync(XiqAnomalyType? anomalyType, int? page, int? limit, XiqAnomalySortField? sortField, XiqSortOrder? sortOrder, bool? excludeMuted);
        global::System.Threading.Tasks.Task<XiqCopilotPagedXiqAnomalyLocationEntity> ListAnomalyLocationsAsync(XiqAnomalyType? anomalyType, int? page, int? limit, XiqAnomalySortField? sortField, XiqSortOrder? sortOrder, bool? excludeMuted, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqDfsRecurenceCountStatsResponse> GetDfsRecurrenceCountStatsAsync(string anomalyId);
        global::System.Threading.Tasks.Task<XiqDfsRecurenceCountStatsResponse> GetDfsRecurrenceCountStatsAsync(string anomalyId, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqDfsRecurenceChannelStatsResponse> GetDfsRecurrenceChannelStatsAsync(string anomalyId);
        global::System.Threading.Tasks.Task<XiqDfsRecurenceChannelStatsResponse> GetDfsRecurrenceChannelStatsAsync(string anomalyId, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Here the time bounds are required, placed after the optional paging and anomaly type.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqCopilotPagedXiqAnomalyDeviceWithLocation> GetCopilotDevicesWithLocationsAsync(int? page, int? limit, XiqAnomalyType? anomalyType, long startTime, long endTime, long? buildingId, XiqAnomalySeverity? severity, bool? excludeMuted, XiqAnomalySortField? sortField, XiqSortOrder? sortOrder, string searchKey);
        global::System.Threading.Tasks.Task<XiqCopilotPagedXiqAnomalyDeviceWithLocation> GetCopilotDevicesWithLocationsAsync(int? page, int? limit, XiqAnomalyType? anomalyType, long startTime, long endTime, long? buildingId, XiqAnomalySeverity? severity, bool? excludeMuted, XiqAnomalySortField? sortField, XiqSortOrder? sortOrder, string searchKey, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Location ids are passed as a sequence along with a nullable anomaly type.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqAnomalyDevicesByLocationResponse> GetDevicesByLocationAsync(XiqAnomalyType? anomalyType, System.Collections.Generic.IEnumerable<long> locationIds);
        global::System.Threading.Tasks.Task<XiqAnomalyDevicesByLocationResponse> GetDevicesByLocationAsync(XiqAnomalyType? anomalyType, System.Collections.Generic.IEnumerable<long> locationIds, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The category breakdown requires time bounds; the other filters are nullable.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqCopilotAnomaliesByCategory> GetCopilotAnomaliesbyCategoryAsync(XiqAnomalyType? anomalyType, long startTime, long endTime, long? buildingId, XiqAnomalySeverity? severity, bool? excludeMuted);
        global::System.Threading.Tasks.Task<XiqCopilotAnomaliesByCategory> GetCopilotAnomaliesbyCategoryAsync(XiqAnomalyType? anomalyType, long startTime, long endTime, long? buildingId, XiqAnomalySeverity? severity, bool? excludeMuted, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The ATP calls take a string anomalyId, like the other anomaly statistics calls.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqAtpPacketCountsResponse> GetAtpPacketCountsAsync(string anomalyId);
        global::System.Threading.Tasks.Task<XiqAtpPacketCountsResponse> GetAtpPacketCountsAsync(string anomalyId, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqAtpDeviceStatsResponse> GetAtpDeviceStatsAsync(string anomalyId);
        global::System.Threading.Tasks.Task<XiqAtpDeviceStatsResponse> GetAtpDeviceStatsAsync(string anomalyId, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Clients are read by long id or, below, by MAC string, with the same view and field
        /// selection types.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqClient> GetClientAsync(long id, System.Collections.Generic.IEnumerable<XiqClientView> views, System.Collections.Generic.IEnumerable<XiqClientField> fields);
        global::System.Threading.Tasks.Task<XiqClient> GetClientAsync(long id, System.Collections.Generic.IEnumerable<XiqClientView> views, System.Collections.Generic.IEnumerable<XiqClientField> fields, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Usage takes a sequence of client ids and required time bounds, and returns one list for
        /// all of them.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqClientUsage>> GetClientUsageAsync(System.Collections.Generic.IEnumerable<long> clientIds, long startTime, long endTime);
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqClientUsage>> GetClientUsageAsync(System.Collections.Generic.IEnumerable<long> clientIds, long startTime, long endTime, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The summary filter set matches ListActiveClientsAsync except for clientConnectionTypes
        /// and userNames, which it does not take.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqClientSummary> GetClientSummaryAsync(System.Collections.Generic.IEnumerable<long> locationIds, System.Collections.Generic.IEnumerable<long> deviceIds, System.Collections.Generic.IEnumerable<int> vlans, System.Collections.Generic.IEnumerable<string> userProfileNames, System.Collections.Generic.IEnumerable<string> ssids, System.Collections.Generic.IEnumerable<string> clientOsNames, int? clientHealthStatus, bool? excludeLocallyManaged, string searchString);
        global::System.Threading.Tasks.Task<XiqClientSummary> GetClientSummaryAsync(System.Collections.Generic.IEnumerable<long> locationIds, System.Collections.Generic.IEnumerable<long> deviceIds, System.Collections.Generic.IEnumerable<int> vlans, System.Collections.Generic.IEnumerable<string> userProfileNames, System.Collections.Generic.IEnumerable<string> ssids, System.Collections.Generic.IEnumerable<string> clientOsNames, int? clientHealthStatus, bool? excludeLocallyManaged, string searchString, global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqClient> GetClientByMacAsync(string clientMac, System.Collections.Generic.IEnumerable<XiqClientView> views, System.Collections.Generic.IEnumerable<XiqClientField> fields);
        global::System.Threading.Tasks.Task<XiqClient> GetClientByMacAsync(string clientMac, System.Collections.Generic.IEnumerable<XiqClientView> views, System.Collections.Generic.IEnumerable<XiqClientField> fields, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Disconnect is keyed by MAC string and returns nothing.
        /// </summary>
        global::System.Threading.Tasks.Task DisconnectClientAsync(string clientMac);
        global::System.Threading.Tasks.Task DisconnectClientAsync(string clientMac, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The list carries many filters, then paging, sorting, views and fields, all as nullable
        /// values or sequences.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqClient> ListActiveClientsAsync(System.Collections.Generic.IEnumerable<long> locationIds, System.Collections.Generic.IEnumerable<long> deviceIds, System.Collections.Generic.IEnumerable<int> vlans, System.Collections.Generic.IEnumerable<string> userProfileNames, System.Collections.Generic.IEnumerable<string> ssids, System.Collections.Generic.IEnumerable<string> clientOsNames, System.Collections.Generic.IEnumerable<int> clientConnectionTypes, int? clientHealthStatus, bool? excludeLocallyManaged, System.Collections.Generic.IEnumerable<string> userNames, string searchString, int? page, int? limit, XiqClientSortField? sortField, XiqSortOrder? sortOrder, System.Collections.Generic.IEnumerable<XiqClientView> views, System.Collections.Generic.IEnumerable<XiqClientField> fields);
        global::System.Threading.Tasks.Task<PagedXiqClient> ListActiveClientsAsync(System.Collections.Generic.IEnumerable<long> locationIds, System.Collections.Generic.IEnumerable<long> deviceIds, System.Collections.Generic.IEnumerable<int> vlans, System.Collections.Generic.IEnumerable<string> userProfileNames, System.Collections.Generic.IEnumerable<string> ssids, System.Collections.Generic.IEnumerable<string> clientOsNames, System.Collections.Generic.IEnumerable<int> clientConnectionTypes, int? clientHealthStatus, bool? excludeLocallyManaged, System.Collections.Generic.IEnumerable<string> userNames, string searchString, int? page, int? limit, XiqClientSortField? sortField, XiqSortOrder? sortOrder, System.Collections.Generic.IEnumerable<XiqClientView> views, System.Collections.Generic.IEnumerable<XiqClientField> fields, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The count takes the list's filters without userNames, paging, sorting, views or fields,
        /// so a count and a page built from the same filters can differ when userNames is set on
        /// the list.
        /// </summary>
        global::System.Threading.Tasks.Task<long> GetActiveClientsCountAsync(System.Collections.Generic.IEnumerable<long> locationIds, System.Collections.Generic.IEnumerable<long> deviceIds, System.Collections.Generic.IEnumerable<int> vlans, System.Collections.Generic.IEnumerable<string> userProfileNames, System.Collections.Generic.IEnumerable<string> ssids, System.Collections.Generic.IEnumerable<string> clientOsNames, System.Collections.Generic.IEnumerable<int> clientConnectionTypes, int? clientHealthStatus, bool? excludeLocallyManaged, string searchString);
        global::System.Threading.Tasks.Task<long> GetActiveClientsCountAsync(System.Collections.Generic.IEnumerable<long> locationIds, System.Collections.Generic.IEnumerable<long> deviceIds, System.Collections.Generic.IEnumerable<int> vlans, System.Collections.Generic.IEnumerable<string> userProfileNames, System.Collections.Generic.IEnumerable<string> ssids, System.Collections.Generic.IEnumerable<string> clientOsNames, System.Collections.Generic.IEnumerable<int> clientConnectionTypes, int? clientHealthStatus, bool? excludeLocallyManaged, string searchString, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The certType filter is nullable.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqCertificate> ListCertificatesAsync(int? page, int? limit, XiqCertificateType? certType);
        global::System.Threading.Tasks.Task<PagedXiqCertificate> ListCertificatesAsync(int? page, int? limit, XiqCertificateType? certType, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Returns a plain string, not a model, so any structure in it has to be parsed by the
        /// caller.
        /// </summary>
        global::System.Threading.Tasks.Task<string> ListPermissionsAsync();
        global::System.Threading.Tasks.Task<string> ListPermissionsAsync(global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The token info read takes no arguments.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqApiTokenInfo> GetCurrentApiTokenInfoAsync();
        global::System.Threading.Tasks.Task<XiqApiTokenInfo> GetCurrentApiTokenInfoAsync(global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// All filters are nullable or plain strings.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqApplication> ListApplicationsAsync(int? page, int? limit, string name, XiqApplicationDetectionProtocol? detectionProtocol, XiqApplicationDetectionType? detectionType, bool? predefined, XiqApplicationSortField? sortField, XiqSortOrder? order);
        global::System.Threading.Tasks.Task<PagedXiqApplication> ListApplicationsAsync(int? page, int? limit, string name, XiqApplicationDetectionProtocol? detectionProtocol, XiqApplicationDetectionType? detectionType, bool? predefined, XiqApplicationSortField? sortField, XiqSortOrder? order, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Here id, n and both time bounds are required.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqApplicationTopClientsUsage>> ListApplicationTopClientsUsageAsync(long id, int n, long startTime, long endTime);
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqApplicationTopClientsUsage>> ListApplicationTopClientsUsageAsync(long id, int n, long startTime, long endTime, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Here n and the time bounds are required; no application id is taken.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqTopApplicationsUsage>> ListTopApplicationsUsageAsync(int n, long startTime, long endTime);
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqTopApplicationsUsage>> ListTopApplicationsUsageAsync(int n, long startTime, long endTime, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Time bounds are required; the other filters are nullable values or sequences.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqAlert> ListAlertsAsync(int? page, int? limit, long startTime, long endTime, System.Collections.Generic.IEnumerable<long> severityIds, System.Collections.Generic.IEnumerable<long> categoryIds, System.Collections.Generic.IEnumerable<long> messageMetadataIds, bool? acknowledged, long? siteId, string keyword, XiqAlertSortField? sortField, XiqSortOrder? order);
        global::System.Threading.Tasks.Task<PagedXiqAlert> ListAlertsAsync(int? page, int? limit, long startTime, long endTime, System.Collections.Generic.IEnumerable<long> severityIds, System.Collections.Generic.IEnumerable<long> categoryIds, System.Collections.Generic.IEnumerable<long> messageMetadataIds, bool? acknowledged, long? siteId, string keyword, XiqAlertSortField? sortField, XiqSortOrder? order, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Fetches a report created by CreateAlertReportAsync as a list of byte arrays, by long id.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<byte[]>> DownloadAlertReportAsync(long id);
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<byte[]>> DownloadAlertReportAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// group is a required XiqAlertGroupQuery, and the time bounds are required too.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqAlertGroupCount>> CountAlertsByGroupAsync(XiqAlertGroupQuery group, bool? acknowledged, long? siteId, long startTime, long endTime);
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqAlertGroupCount>> CountAlertsByGroupAsync(XiqAlertGroupQuery group, bool? acknowledged, long? siteId, long startTime, long endTime, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The site list takes no arguments.
        /// </summary>
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqAlertSite>> ListAvailableSitesAsync();
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqAlertSite>> ListAvailableSitesAsync(global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Active Directory servers page with nullable page and limit.
        /// </summary>
        global::System.Threading.Tasks.Task<PagedXiqActiveDirectoryServer> ListActiveDirectoryServersAsync(int? page, int? limit);
        global::System.Threading.Tasks.Task<PagedXiqActiveDirectoryServer> ListActiveDirectoryServersAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// GetViqInfoAsync, GetHomeAccountAsync and ListExternalAccountsAsync take no arguments.
        /// </summary>
        global::System.Threading.Tasks.Task<XiqViq> GetViqInfoAsync();
        global::System.Threading.Tasks.Task<XiqViq> GetViqInfoAsync(global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<XiqAccount> GetHomeAccountAsync();
        global::System.Threading.Tasks.Task<XiqAccount> GetHomeAccountAsync(global::System.Threading.CancellationToken cancellationToken);
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqExternalAccount>> ListExternalAccountsAsync();
        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqExternalAccount>> ListExternalAccountsAsync(global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Deletes by long id; XiqWebhookSubscription entries are read with ListAsync.
        /// </summary>
        global::System.Threading.Tasks.Task DeleteSubscriptionAsync(long id);
        global::System.Threading.Tasks.Task DeleteSubscriptionAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The ids are passed directly as a sequence, alongside policyId.
        /// </summary>
        global::System.Threading.Tasks.Task DeletePcgAsync(long policyId, System.Collections.Generic.IEnumerable<long> ids);
        global::System.Threading.Tasks.Task DeletePcgAsync(long policyId, System.Collections.Generic.IEnumerable<long> ids, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Deletes by long id and returns nothing.
        /// </summary>
        global::System.Threading.Tasks.Task DeleteOrganizationAsync(long id);
        global::System.Threading.Tasks.Task DeleteOrganizationAsync(long id, global::System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Only the device ids are taken, with no proxy id.
        /// </summary>
        global::System.Threading.Tasks.Task RevokeDevicesRadiusProxyAsync(System.Collections.Generic.IEnumerable<long> ids);
        global::System.Threading.Tasks.Task RevokeDevicesRadiusProxyAsync(System.Collections.Generic.IEnumerable<long> ids, global::System.Threading.CancellationToken cancellationToken);
    }
}
