/*
 * Decodes a three-digit notification code into type, alarm and flash settings and merges several
 * codes into one. The hundreds digit is the type, the tens digit the alarm flag and the units
 * digit the flash flag.
 */
using Application.Features.FMD.Models;
using System.Text.Json.Serialization;

namespace Application.Features.FMD.Models;

public record NotifyConfig
{
    public NotifyConfig(int config)
    {
        ConvertToConfig(config);
    }
    public NotifyConfig(int config, FdNotifyMsgType msgType)
    {
        ConvertToConfig(config);
        MessageType = msgType;
    }

    [JsonPropertyName("msg")]
    public FdNotifyMsgType MessageType { get; set; }
    [JsonPropertyName("type")]
    public int NotifyType { get; set; }
    [JsonPropertyName("alarm")]
    public bool Alarm { get; set; }
    [JsonPropertyName("flash")]
    public bool Flash { get; set; }

    private void ConvertToConfig(int config)
    {
        // A code outside 100–311, or one with a flag digit other than 0 or 1, leaves the defaults
        // of type 0, no alarm and no flash. For example, 211 gives type 2 with alarm and flash,
        // while 120 is rejected.
        if (config < 100 || config > 311)
        {
            return;
        }
        var type = config / 100;
        var alarm = (config / 10) % 10;
        var flash = config % 10;

        var isValid = alarm is 0 or 1 &&
                      flash is 0 or 1;

        if (!isValid)
        {
            return;
        }

        NotifyType = type;
        Alarm = alarm == 1;
        Flash = flash == 1;
    }

    /// <summary>
    /// Takes the highest type and ORs the flags, so [101, 210] gives 200 + 10 + 1 = 211. Null or
    /// empty input gives 0, and invalid codes add nothing.
    /// </summary>
    public static int Combine(IEnumerable<int>? configs)
    {
        if (configs is null || !configs.Any())
        {
            return 0;
        }

        var parsedConfigs = configs.Select(c => new NotifyConfig(c)).ToList();
        var max = parsedConfigs.Max(c => c.NotifyType);
        var hasAlarm = parsedConfigs.Any(c => c.Alarm);
        var hasFlash = parsedConfigs.Any(c => c.Flash);

        return max * 100 + (hasAlarm ? 10 : 0) + (hasFlash ? 1 : 0);
    }

    public override string ToString()
    {
        return $"{MessageType} Type: {(FdNotifyType)NotifyType} , Alarm: {Alarm}, Flash: {Flash}";
    }
}
