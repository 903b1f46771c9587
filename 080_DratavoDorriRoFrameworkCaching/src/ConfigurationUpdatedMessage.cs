/*
 * Wire form of a configuration change: the operation, the key's group and user, the
 * assembly-qualified type name, and the JSON data, which is null for deletes. BuildMessage fills
 * it and HandleConfigurationUpdate reads it.
 */
namespace Dratavo.DorriRo.Framework.Caching
{
    using System;
    using Dratavo.DorriRo.Framework.Security;

    public class ConfigurationUpdatedMessage
    {
        public Operation Operation
        {
            get;
            set;
        }

        public int? GroupId
        {
            get;
            set;
        }

        public Guid? UserInfoPublicId
        {
            get;
            set;
        }

        public string TypeName
        {
            get;
            set;
        }

        public string Data
        {
            get;
            set;
        }
    }
}
