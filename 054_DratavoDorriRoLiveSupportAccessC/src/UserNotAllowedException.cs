using System;

namespace Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions
{
    public class UserNotAllowedException : Exception
    {
        private AccessControlResult _accessControlResult;
        public AccessControlResult AccessControlResult => _accessControlResult;
    }
}
