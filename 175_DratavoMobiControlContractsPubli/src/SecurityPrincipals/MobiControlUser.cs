/*
 * A user whose constructor sets Kind to the matching UserKind value; adds a nullable last password
 * change date.
 */
using System;

namespace Dratavo.MobiControl.Contracts.PublicApi.SecurityPrincipals
{
	public class MobiControlUser : User
	{
		public MobiControlUser()
		{
			Kind = UserKind.MobiControlUser;
		}

		public DateTime? LastPasswordChangeDate { get; set; }
	}
}
