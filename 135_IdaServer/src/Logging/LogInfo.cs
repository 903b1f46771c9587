/*
 * Plain carrier of per-scope log context fields; ToString renders them through the FieldsToString
 * helper.
 */
using Ida.Server.Utils;

namespace Ida.Server.Logging;

[Serializable]
internal class LogInfo {
    public string? Cid;
    public string? Type;
    public string? Tenant;
    public string? User;
    public string? DataSourceId;
    public object? Data;

    public override string ToString() {
        return this.FieldsToString();
    }
}
