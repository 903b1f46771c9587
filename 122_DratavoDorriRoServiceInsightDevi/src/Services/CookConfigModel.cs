/*
 * Holds two integer period settings, read and written as JSON under cookersPeriod and
 * cookedMsgSendPeriod.
 */
using System.Text.Json.Serialization;
namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;

public class CookConfigModel
{
    [JsonPropertyName("cookersPeriod")]
    public int CookersPeriod { get; set; }

    [JsonPropertyName("cookedMsgSendPeriod")]
    public int CookedMsgSendPeriod { get; set; }
}
