/*
 * Abstract base for every user kind. Subclasses set Kind in their constructors, but its setter is
 * public, so it can change after construction. Also holds EULA acceptance, lock state and failed
 * login count.
 */
using System;

namespace Dratavo.MobiControl.Contracts.PublicApi.SecurityPrincipals
{
	public abstract class User
	{
		public string Name { get; set; }

		public string DisplayName { get; set; }

		public UserKind Kind { get; set; }

		public bool? IsEulaAccepted { get; set; }

		public DateTime? EulaAcceptanceDate { get; set; }
		
		public bool IsAccountLocked { get; set; }

		public int NumberOfFailedLogins { get; set; }
	}
}
