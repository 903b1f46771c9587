/*
 * Exception whose message names the denied chat feature and which keeps the AccessControlResult,
 * so a handler can see whether permission or the feature was missing.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions
{
    public class UserNotAllowedException : Exception
    {
        private AccessControlResult _accessControlResult;

        /// <summary>
        /// For chatFeature "x" the message reads "User is not allowed to use x".
        /// </summary>
        public UserNotAllowedException(string chatFeature, AccessControlResult accessControlResult)
            : base($"User is not allowed to use {chatFeature}")
        {
            _accessControlResult = accessControlResult;
        }

        public AccessControlResult AccessControlResult => _accessControlResult;
    }
}
