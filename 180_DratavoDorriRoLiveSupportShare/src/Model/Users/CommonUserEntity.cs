/*
 * User entity with polymorphic JSON for the technician and device subtypes, plus extension methods
 * that keep an OS id and a system-admin flag in an internal Extras dictionary. Extras is marked
 * JsonIgnore, so these values never travel in serialized messages and live only on the object that
 * was set. The setters write to the dictionary, and the getters read from it, falling back to null
 * or false.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.Users;

/// <summary>
/// These attributes map different types to a named JSON types. This is required for de-serialization types not known at compile time.
/// </summary>
[JsonDerivedType(typeof(TechnicianUserEntity), nameof(TechnicianUserEntity))]
[JsonDerivedType(typeof(DeviceUserEntity), nameof(DeviceUserEntity))]
public class CommonUserEntity : UserEntity
{
    public string UserName { get; set; }

    public string ExternalId { get; set; }

    /// <summary>
    /// Generic name value pair without pre-defined attributes.
    /// </summary>
    [JsonIgnore]
    internal Dictionary<string, object> Extras { get; private set; } = new Dictionary<string, object>();

    /// <summary>
    /// The property is virtual so that subtypes can fix the type, while the base class keeps a
    /// settable value.
    /// </summary>
    public virtual ParticipantType Type { get; set; }
}

public static class CommonUserEntityExtensions
{
    private const string KEY_OSID = "OsId";
    private const string KEY_SYSTEM_ADMIN = "SystemAdmin";

    public static int? GetOsId(this CommonUserEntity entity)
    {
        // A null entity, a missing key, or a stored value that Convert.ToInt32 rejects (for
        // example "abc") all end in the empty catch, and the method returns null.
        try
        {
            if (entity.Extras.TryGetValue(KEY_OSID, out var value))
            {
                return Convert.ToInt32(value);
            }
        }
        catch
        {
        }

        return null;
    }

    public static void SetOsId(this CommonUserEntity entity, int osId)
    {
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }

        // Indexer assignment overwrites an earlier value instead of throwing on a duplicate key.
        entity.Extras[KEY_OSID] = osId;
    }

    public static void SetSystemAdmin(this CommonUserEntity entity, bool isSystemAdmin)
    {
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }

        entity.Extras[KEY_SYSTEM_ADMIN] = isSystemAdmin;
    }

    public static bool IsSystemAdmin(this CommonUserEntity entity)
    {
        // Short-circuiting runs the cast only after the key is found; a stored value that is not a
        // bool would throw InvalidCastException.
        return entity != null &&
            entity.Extras.TryGetValue(KEY_SYSTEM_ADMIN, out var value) &&
            (bool)value;
    }
}
