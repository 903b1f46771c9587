/*
 * Shared user entity that serializes polymorphically as a device or technician user through a type
 * discriminator. It keeps extra values in an internal dictionary that JSON ignores, and these
 * values are read and written only through the extension methods below.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Mellerex.Share.Model.Users
{
    [JsonDerivedType(typeof(DeviceUserEntity), "DeviceUserEntity")]
    [JsonDerivedType(typeof(TechnicianUserEntity), "TechnicianUserEntity")]
    public class CommonUserEntity : UserEntity
    {
        public string UserName { get; set; }
        public string ExternalId { get; set; }
        public virtual ParticipantType Type { get; set; }
        /// <summary>
        /// Extras is never serialized, so OS id and system-admin values set here are lost after a
        /// JSON round trip.
        /// </summary>
        [JsonIgnore]
        internal Dictionary<string, object> Extras { get; private set; } = new Dictionary<string, object>();
    }

    public static class CommonUserEntityExtensions
    {
        private const string OsIdExtraKey = "OsId";
        private const string SystemAdminExtraKey = "SystemAdmin";

        /// <summary>
        /// Device user should contain osId in its entity
        /// </summary>
        public static int? GetOsId(this CommonUserEntity entity)
        {
            // A null entity, or a stored value that Convert.ToInt32 cannot handle, is swallowed by
            // the catch and gives null; for example, a stored 42 returns 42.
            try
            {
                if (entity.Extras.TryGetValue(OsIdExtraKey, out var osId))
                {
                    return Convert.ToInt32(osId);
                }
            }
            catch
            { }
            return null;
        }

        public static void SetOsId(this CommonUserEntity entity, int osId)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            entity.Extras[OsIdExtraKey] = osId;
        }

        public static void SetSystemAdmin(this CommonUserEntity entity, bool isSystemAdmin)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            entity.Extras[SystemAdminExtraKey] = isSystemAdmin;
        }

        public static bool IsSystemAdmin(this CommonUserEntity entity)
        {
            // A missing key or a null entity gives false; the cast expects the stored value to be
            // a bool, which is what SetSystemAdmin writes.
            return entity?.Extras.TryGetValue(SystemAdminExtraKey, out var isSysAdmin) == true ? (bool)isSysAdmin : false;
        }
    }
}
