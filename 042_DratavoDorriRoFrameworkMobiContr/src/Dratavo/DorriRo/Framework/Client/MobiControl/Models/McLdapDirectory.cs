/*
 * Data contract for one LDAP directory entry as the MobiControl server reports it: reference id,
 * name, directory kind, server host and port, each serialized under the name listed on it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.Client.MobiControl.Models {
	[DataContract]
	[ExcludeFromCodeCoverage]
	[Serializable]
	public class McLdapDirectory {
		[DataMember(Name = "ReferenceId")]
		public string? ReferenceId { get; set; }

		[DataMember(Name = "Name")]
		public string? Name { get; set; }

		[DataMember(Name = "DirectoryKind")]
		public ContextProviderType DirectoryKind { get; set; }

		[DataMember(Name = "Server")]
		public string? Server { get; set; }

		[DataMember(Name = "Port")]
		public int Port { get; set; }
	}
}
