/*
 * Lists workbench support actions, where zero means none, and the delta or full sync modes.
 */
namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models
{
    public enum WorkbenchActionTypeWeb
    {
        None = 0,

        DeviceTextChat = 1,

        DeviceRemoteControl = 2,

        PreviewActivity = 3,
    }

    /// <summary>
    /// No member is zero, so a default-initialised value matches no named mode.
    /// </summary>
    public enum SyncModeWeb
    {
        Delta = 1,

        Full = 2
    }
}
