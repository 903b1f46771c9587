/*
 * A user right that also lists the parent groups it inherits from, each with its own allowed flag.
 */
using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi.Security
{
	public class UserRightDetails
	{
		public string Permission { get; set; }

		public bool IsAllowed { get; set; }
		
		public IEnumerable<UserRightParentGroup> InheritsFrom { get; set; }

		public RoleType Role { get; set; }
		
		public Asset Asset { get; set; }
	}

	public class UserRightParentGroup
	{
		public string Name { get; set; }

		public bool IsAllowed { get; set; }
	}
}
