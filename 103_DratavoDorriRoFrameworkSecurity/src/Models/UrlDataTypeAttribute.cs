using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// Validates URL strings by scheme, fragment and, optionally, relative form.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter,
        AllowMultiple = false)]
    public sealed class UrlDataTypeAttribute : DataTypeAttribute
    {
        private readonly string[] schemes;
        private readonly bool fragmentsAllowed;
        private readonly bool relativeUrlAllowed;

        /// <summary>
        /// Gets the schemes to match.
        /// </summary>
        public IEnumerable<string> SupportedSchemes => schemes;

        /// <summary>
        /// Gets a value indicating whether url fragment part is allowed.
        /// </summary>
        public bool AllowFragmentsInUrl => fragmentsAllowed;

        /// <summary>
        /// Gets a value indicating whether validation of relative URLs is supported.
        /// </summary>
        public bool AllowRelativeUrl => relativeUrlAllowed;

        /// <summary>
        /// Initializes a new instance of the <see cref="UrlDataTypeAttribute"/> class.
        /// Supports HTTP, HTTPS, FTP schemes by default.
        /// Fragment part is allowed.
        /// </summary>
        public UrlDataTypeAttribute()
            : this(null, true, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UrlDataTypeAttribute"/> class.
        /// Supports HTTP, HTTPS, FTP schemes by default.
        /// </summary>
        /// <param name="allowFragmentsInUrl">Flag indicating whether fragments are allowed.</param>
        public UrlDataTypeAttribute(bool allowFragmentsInUrl)
            : this(null, allowFragmentsInUrl, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UrlDataTypeAttribute"/> class.
        /// </summary>
        /// <param name="supportedSchemes">Resource URI schemes required to perform HTTP requests.
        /// Defaults to HTTP, HTTPS and FTP.</param>
        public UrlDataTypeAttribute(string[] supportedSchemes)
            : this(supportedSchemes, true, false)
        {
        }

        /// <summary>
        /// This initializer runs before the constructor body, so it is already set when the null
        /// check below substitutes it.
        /// </summary>
        private readonly string[] defaultSchemes = new string[] {"HTTP", "HTTPS", "FTP" };

        /// <summary>
        /// Initializes a new instance of the <see cref="UrlDataTypeAttribute"/> class.
        /// </summary>
        /// <param name="supportedSchemes">Resource URI schemes required to perform HTTP requests.
        /// Defaults to HTTP, HTTPS and FTP.</param>
        /// <param name="allowFragmentsInUrl">Flag indicating whether fragments are allowed.</param>
        public UrlDataTypeAttribute(string[] supportedSchemes, bool allowFragmentsInUrl)
            : this(supportedSchemes, allowFragmentsInUrl, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UrlDataTypeAttribute"/> class.
        /// </summary>
        /// <param name="supportedSchemes">Resource URI schemes required to perform HTTP requests.
        /// Defaults to HTTP, HTTPS and FTP.</param>
        /// <param name="allowFragmentsInUrl">Flag indicating whether fragments are allowed.</param>
        /// <param name="allowRelativeUrl">Flag indicating whether relative URL is allowed.</param>
        public UrlDataTypeAttribute(string[] supportedSchemes, bool allowFragmentsInUrl, bool allowRelativeUrl)
            : base(DataType.Url)
        {
            if (supportedSchemes == null)
            {
                supportedSchemes = defaultSchemes;
            }

            // Schemes are upper-cased here and compared upper-cased in IsValid, so matching
            // ignores case.
            schemes = supportedSchemes.Select(scheme => scheme.ToUpperInvariant()).ToArray();
            fragmentsAllowed = allowFragmentsInUrl;
            relativeUrlAllowed = allowRelativeUrl;
        }

        public override bool IsValid(object value)
        {
            // Null and non-string values count as valid; use [Required] to reject null.
            if (!(value is string url))
            {
                return true;
            }

            UriKind uriKind = AllowRelativeUrl ? UriKind.RelativeOrAbsolute : UriKind.Absolute;
            var result = Uri.TryCreate(url, uriKind, out Uri uri);
            if (result)
            {
                if (uri.IsAbsoluteUri)
                {
                    result &= Uri.IsWellFormedUriString(url, UriKind.Absolute) &&
                              SupportedSchemes.Contains(uri.Scheme.ToUpperInvariant()) &&
                              (AllowFragmentsInUrl || uri.Fragment.IsNullOrEmpty());
                }
                else
                {
                    // Relative URLs skip the scheme check. A fragment counts only if '#' is
                    // followed by at least one character, so "page#" is not treated as having one.
                    var fragmentRegex = new Regex("#(.+)", RegexOptions.None, TimeSpan.FromSeconds(2));
                    var hasUriFragment = fragmentRegex.IsMatch(url);

                    // Relative URLs are rejected if they contain a literal space.
                    result = !url.Contains(" ") && (AllowFragmentsInUrl || !hasUriFragment);
                }
            }

            return result;
        }
    }
}
