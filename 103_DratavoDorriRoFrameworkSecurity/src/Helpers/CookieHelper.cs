using System;
using System.Linq;
using System.Net;

namespace Dratavo.DorriRo.Framework.Security.Helpers
{
    /// <summary>
    /// Builds cookies limited to HTTPS and hidden from scripts, and replaces existing cookies by
    /// name.
    /// </summary>
    public static class CookieHelper
    {
        private const string RootPath = "/";

        /// <summary>
        /// Makes a cookie based on the domain.
        /// </summary>
        /// <param name="name">Cookie name.</param>
        /// <param name="value">Cookie value.</param>
        /// <param name="domain">Cookie domain.</param>
        /// <returns>Configured instance of <see cref="Cookie"/> class.</returns>
        public static Cookie MakeCookie(string name, string value, string domain)
        {
            // An empty value is allowed; only null is rejected.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(Properties.Resources.CookieHelper_NameShouldBeProvided);
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (string.IsNullOrEmpty(domain))
            {
                throw new ArgumentException(Properties.Resources.CookieHelper_DomainShouldBeProvided);
            }

            // The path is the site root, so the cookie is sent for every path on the domain.
            return new Cookie(name, value, path: RootPath, domain)
            {
                HttpOnly = true,
                Secure = true
            };
        }

        /// <summary>
        /// Tries to add a <see cref="Cookie" /> to be stored in the given <see cref="CookieContainer" />.
        /// If a cookie already exists with the same name, mark it as expired.
        /// The expired cookie will be excluded from any collection of cookies, but can still be stored in an instance
        /// of the <see cref="CookieContainer" /> class by using the Add method.
        /// </summary>
        /// <param name="cookieContainer">A collection of <see cref="Cookie" /> instances that are stored.</param>
        /// <param name="baseUri">The URI of the resource that the cookies being added belong to.</param>
        /// <param name="cookie">The cookie to be added.</param>
        public static void TryAddCookie(CookieContainer cookieContainer, string baseUri, Cookie cookie)
        {
            if (cookieContainer == null)
            {
                throw new ArgumentNullException(nameof(cookieContainer));
            }

            if (string.IsNullOrEmpty(baseUri))
            {
                throw new ArgumentException(Properties.Resources.CookieHelper_UriShouldBeProvided);
            }

            if (cookie == null)
            {
                throw new ArgumentNullException(nameof(cookie));
            }

            // Throws UriFormatException when baseUri is not an absolute URI.
            var uri = new Uri(baseUri);

            foreach (Cookie item in cookieContainer.GetCookies(uri).Cast<Cookie>())
            {
                // Earlier cookies with the same name are marked expired instead of removed, so the
                // new one is the only live cookie with that name.
                if (!item.Expired && item.Name == cookie.Name)
                {
                    item.Expired = true;
                }
            }

            cookieContainer.Add(cookie);
        }
    }
}
