/*
 * Names the kinds of external ticketing server, with Custom as zero, the default value.
 */
namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models
{
    public enum ServerTypeWeb
    {
        Custom = 0,

        ServiceNow = 1,

        Jira = 2
    }
}
