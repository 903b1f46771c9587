/*
 * Exception that exposes an AccessControlResult through a read-only property.
 */
using System;

namespace Dratavo.Mellerex.AccessControl
{
    public class UserNotAllowedException : Exception
    {
        private AccessControlResult accessControlResult;

        public AccessControlResult AccessControlResult => accessControlResult;
    }
}
