namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    /// <summary>
    /// The operations of the XIQ API that the location adapters call: login, the location tree,
    /// floors, floor maps, devices with their radios, and clients.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial interface IExtremeServiceClient
    {
        global::System.Threading.Tasks.Task<XiqLoginResponse> LoginAsync(XiqLoginRequest body, global::System.Threading.CancellationToken cancellationToken = default);

        global::System.Threading.Tasks.Task<PagedXiqFloor> ListFloorsAsync(int? page, int? limit, string name, XiqSortOrder? order, global::System.Threading.CancellationToken cancellationToken = default);

        global::System.Threading.Tasks.Task<System.Collections.Generic.List<XiqLocation>> GetLocationTreeAsync(long? parentId, bool? expandChildren, global::System.Threading.CancellationToken cancellationToken = default);

        global::System.Threading.Tasks.Task<PagedXiqLocationTreeMap> GetLocationMapsListAsync(int? page = null, int? limit = null, long? floorId = null, bool? maps = null, global::System.Threading.CancellationToken ct = default);

        global::System.Threading.Tasks.Task<PagedXiqLocationTreeDevice> GetLocationDevicesListAsync(int? page, int? limit, long? locationId, bool? expandChildren, global::System.Threading.CancellationToken cancellationToken = default);

        global::System.Threading.Tasks.Task<PagedXiqDevice> ListDevicesAsync(int? page = null, int? limit = null, long? locationId = null, global::System.Threading.CancellationToken ct = default);

        global::System.Threading.Tasks.Task<PagedXiqRadioEntity> ListDevicesRadioInformationAsync(int? page, int? limit, System.Collections.Generic.IEnumerable<long> deviceIds, bool? includeDisabledRadio, global::System.Threading.CancellationToken cancellationToken = default);

        global::System.Threading.Tasks.Task<PagedXiqClient> ListActiveClientsAsync(System.Collections.Generic.IEnumerable<long> location_id = null, int? page = null, int? limit = null, System.Collections.Generic.IEnumerable<XiqClientView> view = null, global::System.Threading.CancellationToken cancellationToken = default);

        global::System.Threading.Tasks.Task<XiqClient> GetClientByMacAsync(string clientMac, System.Collections.Generic.IEnumerable<XiqClientView> views = null, System.Collections.Generic.IEnumerable<XiqClientField> fields = null, global::System.Threading.CancellationToken cancellationToken = default);
    }
}
