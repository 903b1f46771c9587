/*
 * Input for setting rights: a role and an asset, with a list of permission names, each marked
 * allowed or denied.
 */
using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi.Security
{
	public class InputRightsGroup
	{
		public RoleType Role { get; set; }

		public Asset Asset { get; set; }

		public IEnumerable<InputRightsGroupItem> Rights { get; set; }
	}

	public class InputRightsGroupItem
	{
		public string Permission { get; set; }
		public bool IsAllowed { get; set; }
	}
}
