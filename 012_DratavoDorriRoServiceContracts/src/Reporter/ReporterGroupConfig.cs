using System.Runtime.Serialization;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Service.Contracts.Reporter
{
    /// <summary>
    /// Config for default reporter group
    /// </summary>
    [DataContract]
    public class ReporterGroupConfig
    {
        /// <summary>
        /// Identifies the reporter group for whom report access is been requested to.
        /// </summary>
        [DataMember(Name = "groupId")]
        [ConfigurationSetting("groupId", IsGroupSetting = true)]
        public int GroupId { get; set; }

        /// <summary>
        /// Qualified Reporter group to whom the report access is been requested to.
        /// </summary>
        [IgnoreDataMember]
        public QualifiedLdapGroup QualifiedReporterGroup
        {
            get
            {
                // A new wrapper is built from the stored string on each read, so changes must go
                // through the setter to persist.
                return new QualifiedLdapGroup(ReporterGroup);
            }
            set
            {
                // Only the joined string is kept and serialized, e.g. "conn/grp"; assigning null
                // clears ReporterGroup.
                ReporterGroup = value != null
                                    ? value.ToString()
                                    : null;
            }
        }


        /// <summary>
        /// Is the reporter group a ldap group or not
        /// </summary>
        [DataMember(Name = "isLdap")]
        [ConfigurationSetting("ReporterGroup.isLdap", IsGroupSetting = true)]
        public bool IsLdap { get; set; }

        /// <summary>
        /// Reporter group if LDAP
        /// </summary>
        [DataMember(Name = "reporterGroup")]
        [ConfigurationSetting("ReporterGroup.groupName", IsGroupSetting = true)]
        public string? ReporterGroup { get; set; }
    }
}
