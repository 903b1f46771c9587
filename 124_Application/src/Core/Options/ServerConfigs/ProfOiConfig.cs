using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;

namespace Application.Core.Options.ServerConfigs;

/// <summary>
///     Represents the profile override and inheritance configuration.
/// </summary>
public record ProfOiConfig
{
    /// <summary>
    ///     The configuration section name.
    /// </summary>
    public const string NAME = "profOI";

    /// <summary>
    ///     Gets the composite profile. This is a profile that is composed of all overridden values from all defined profiles.
    /// </summary>
    public Profile Composite => MergeProfiles(Profiles);

    /// <summary>
    ///     Gets the defined profiles. This always returns a new instance of the profiles list.
    /// </summary>
    public Profile[] Profiles
    {
        get => JsonSerializer.Deserialize<Profile[]>(ProfilesStr) ?? [];
        internal set => ProfilesStr = JsonSerializer.Serialize(value);
    }

    /// <summary>
    ///     Gets the internally represented raw profiles string.
    /// </summary>
    [ConfigurationKeyName("profiles")]
    [JsonIgnore]
    internal string ProfilesStr { get; set; } = "[]";

    private Profile MergeProfiles(Profile[] profiles)
    {
        // An empty profile list yields a default Profile rather than null.
        Profile composite = new();
        if (profiles.Length == 0)
        {
            return composite;
        }

        // This reads Profiles again instead of using the parameter, so the merge runs on a freshly
        // deserialized array. The aggregate mutates its first element in place, and this keeps the
        // instances stored in ProfilesStr unchanged.
        Profile initial = Profiles[0];
        return Profiles
            .Skip(1)
            .Aggregate(initial, (agg, cur) =>
            {
                // Names are joined in array order, for example "A, B, C".
                agg.ProfileName += ", " + cur.ProfileName;
                // Cooker flags are unioned, so every flag set in any profile stays set.
                agg.CookerFlag |= cur.CookerFlag;
                // The limits take the smallest value across profiles, which makes the most
                // restrictive setting win.
                agg.CollectionConfigs.CollectorPeriod =
                    Math.Min(agg.CollectionConfigs.CollectorPeriod, cur.CollectionConfigs.CollectorPeriod);
                agg.CollectionConfigs.LocationThreshold =
                    Math.Min(agg.CollectionConfigs.LocationThreshold, cur.CollectionConfigs.LocationThreshold);
                agg.CollectionConfigs.DdsMessageSize =
                    Math.Min(agg.CollectionConfigs.DdsMessageSize, cur.CollectionConfigs.DdsMessageSize);
                agg.CollectionConfigs.MaxLocationReadingsPerHour = Math.Min(
                    agg.CollectionConfigs.MaxLocationReadingsPerHour,
                    cur.CollectionConfigs.MaxLocationReadingsPerHour);
                // Upload permissions are ORed, so if any one profile allows cellular or roaming
                // upload, the composite allows it too.
                agg.CollectionConfigs.UploadCellular |= cur.CollectionConfigs.UploadCellular;
                agg.CollectionConfigs.UploadRoaming |= cur.CollectionConfigs.UploadRoaming;

                return agg;
            });
    }

    /// <summary>
    ///     Gets the string representation of the delivery source.
    /// </summary>
    public string DeliverySource
    {
        get
        {
            // Composite is rebuilt on every access, so each read of this property deserializes and
            // merges all the profiles again.
            switch (Composite.CollectionConfigs)
            {
                // Roaming is reported only when cellular upload is also allowed. Roaming on its
                // own, without cellular, falls through to Wifi.
                case { UploadRoaming: true, UploadCellular: true }:
                    return "Roaming";
                case { UploadCellular: false }:
                    return "Wifi";
                // Reached only when cellular is allowed and roaming is not.
                default:
                    return "Cellular";
            }
        }
    }
}

/// <summary>
///     Represents an out of box profile.
/// </summary>
public record Profile
{
    /// <summary>
    ///     Gets the profile name.
    /// </summary>
    [JsonPropertyName("profileName")]
    public string ProfileName { get; set; } = "";

    /// <summary>
    ///     Gets the cooker flags.
    /// </summary>
    [JsonPropertyName("cookMask")]
    public Domain.Enums.CookerFlags CookerFlag { get; set; }

    /// <summary>
    ///     Gets the collection configuration.
    /// </summary>
    [JsonPropertyName("config")]
    public CollectionConfig CollectionConfigs { get; set; } = new();
}
