using System;
using System.Net.Mail;

namespace Dratavo.DorriRo.Framework.SelfHost.Helpers
{
    /// <summary>
    /// Helpers for the e-mail providers.
    /// </summary>
    public static class EmailProviderHelper
    {
        /// <summary>
        /// Determines whether the text is a single e-mail address (with no display name).
        /// </summary>
        /// <param name="address">The text to test.</param>
        /// <returns><c>true</c> if the text is an e-mail address.</returns>
        public static bool IsEmailAddress(string address)
        {
            return !string.IsNullOrWhiteSpace(address)
                && MailAddress.TryCreate(address, out var mailAddress)
                && string.Equals(mailAddress.Address, address.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
