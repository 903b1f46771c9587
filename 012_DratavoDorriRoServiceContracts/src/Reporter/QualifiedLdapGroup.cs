using System;

using Dratavo.DorriRo.Service.Contracts.Properties;

namespace Dratavo.DorriRo.Service.Contracts.Reporter
{
    /// <summary>
    /// Helper object to hold Ldap Group info (separate and qualified format)
    /// </summary>
    public class QualifiedLdapGroup
    {
        /// <summary>
        /// Defines the separators for qualified ldap group name.
        /// </summary>
        public static readonly char[] Separators = { '/', '\\' };
        /// <summary>
        /// Holds the joined "connection/group" form, or the bare group name; both name properties
        /// are parsed back out of it on every read, so nothing else needs to stay in sync.
        /// </summary>
        private readonly string qualifiedGroupSource;

        /// <summary>
        /// Gets the connection name part for qualified ldap group source.
        /// </summary>
        public string ConnectionName => GetConnectionName(qualifiedGroupSource);

        /// <summary>
        /// Gets the group name for qualified ldap group source.
        /// </summary>
        public string GroupName => GetGroupName(qualifiedGroupSource);

        /// <summary>
        /// Initializes a new instance of the <see cref="QualifiedLdapGroup"/> class.
        /// </summary>
        /// <param name="qualifiedGroupSource">The qualified group source.</param>
        public QualifiedLdapGroup(string qualifiedGroupSource)
        {
            // Stored as given with no check, so a value with two or more separators such as
            // "a/b/c" is accepted here; HasConnectionName is then false and GroupName returns the
            // whole string.
            this.qualifiedGroupSource = qualifiedGroupSource;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QualifiedLdapGroup" /> class.
        /// </summary>
        /// <param name="connectionName">Name of the connection.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <exception cref="System.ArgumentException">
        /// throws if the connection name was not provided but group name was
        /// throws if the connection or group name contains separators.
        /// </exception>
        public QualifiedLdapGroup(string connectionName, string groupName)
        {
            // Null and empty are treated alike, so the split checks below never see null.
            connectionName = connectionName ?? string.Empty;
            groupName = groupName ?? string.Empty;

            // A connection with no group has no qualified form; both empty is allowed and yields
            // an empty source.
            if (string.IsNullOrEmpty(groupName) && !string.IsNullOrEmpty(connectionName))
            {
                throw new ArgumentException(Resources.Error_GroupNameShallBeProvided);
            }

            // Split with one separator gives two parts, so any '/' or '\' in the name throws;
            // otherwise "a/b" plus "c" would round-trip as connection "a" and group "b".
            if (connectionName.Split(Separators).Length > 1)
            {
                throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.Error_ConnectionNameShallNotContainSeparators, Separators[0], Separators[1]));
            }

            if (groupName.Split(Separators).Length > 1)
            {
                throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.Error_GroupNameShallNotContainSeparators, Separators[0], Separators[1]));
            }

            // Only built from parts already checked, so this source always splits back into the
            // same connection and group.
            qualifiedGroupSource = GetQualifiedLdapGroup(connectionName, groupName);
        }

        /// <summary>
        /// Gets the qualified ldap group.
        /// </summary>
        /// <param name="connectionName">Name of the connection.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <returns>
        /// Qualified ldap group name for a ldap group.
        /// In the format <connectionName>/<groupName> for the ldap group which is within a connection.
        /// And <groupName> for the ldap group which is outside the connection.
        /// </returns>
        private static string GetQualifiedLdapGroup(string connectionName, string groupName)
        {
            // Argument {2} is Separators[0], so "conn" and "grp" give "conn/grp"; a '\' form is
            // only accepted on read.
            var format = "{0}{2}{1}"; //handling connectionName and groupName with / or \
            if (string.IsNullOrEmpty(connectionName) && string.IsNullOrEmpty(groupName))
            {
                format = string.Empty;
            }
            else if (string.IsNullOrEmpty(connectionName))
            {
                // No connection: the group name alone, e.g. "grp", which HasConnectionName then
                // reports as having none.
                format = "{1}";
            }

            return string.Format(System.Globalization.CultureInfo.InvariantCulture, format, connectionName, groupName, Separators[0]);
        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>The string format of the <see cref="QualifiedLdapGroup"/> object.</returns>
        public override string ToString()
        {
            return qualifiedGroupSource;
        }

        /// <summary>
        /// Determines whether the qualified ldap group source has a connection name.
        /// </summary>
        private bool HasConnectionName()
        {
            var hasConnectionName = false;
            if (!string.IsNullOrEmpty(qualifiedGroupSource))
            {
                // Only exactly two non-empty parts count as connection plus group; "grp" gives
                // one, "/grp" also gives one because the empty leading part is dropped.
                hasConnectionName = qualifiedGroupSource.Split(Separators, StringSplitOptions.RemoveEmptyEntries).Length == 2;
            }

            return hasConnectionName;
        }

        /// <summary>
        /// Gets the name of the connection from the qualified group source.
        /// </summary>
        /// <returns>The name of the connection.</returns>
        private string GetConnectionName(string qualifiedGroupSource)
        {
            var connectionName = string.Empty;
            if (HasConnectionName())
            {
                connectionName = qualifiedGroupSource.Split(Separators, StringSplitOptions.RemoveEmptyEntries)[0];
            }

            return connectionName;
        }
        /// <summary>
        /// Gets the name of the group from the qualified group source.
        /// </summary>
        /// <returns>The name of the group.</returns>
        private string GetGroupName(string qualifiedGroupSource)
        {
            // With no connection the full source is the group name, and null comes back as empty
            // rather than null.
            var groupName = qualifiedGroupSource ?? string.Empty;

            if (!string.IsNullOrEmpty(qualifiedGroupSource) && HasConnectionName())
            {
                groupName = qualifiedGroupSource.Split(Separators, StringSplitOptions.RemoveEmptyEntries)[1];
            }
            return groupName;
        }
    }
}
