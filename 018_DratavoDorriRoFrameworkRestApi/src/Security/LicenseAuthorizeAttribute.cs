using System;
using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.Framework.Security;

namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    /// <summary>
    /// Validates license status before running an action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    [ExcludeFromCodeCoverage]
    public sealed class LicenseAuthorizeAttribute : Attribute
    {
        /// <summary>
        /// Instantiates a new instance of <see cref="LicenseAuthorizeAttribute"/> class.
        /// When not using the argumemt constructor the minimum accepted LicenseStatus is New.
        /// </summary>
        public LicenseAuthorizeAttribute():this(LicenseStatus.New)
        {
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="LicenseAuthorizeAttribute"/> class.
        /// When using this constructor you can specify the minimum accepted LicenseStatus by setting "minimumLicenseStatus".
        /// </summary>
        /// <param name="minimumLicenseStatus"></param>
        public LicenseAuthorizeAttribute(LicenseStatus minimumLicenseStatus)
        {
            MinimumLicenseStatus = minimumLicenseStatus;
        }

        /// <summary>
        /// Gets the minimum accepted LicenseStatus.
        /// </summary>
        public LicenseStatus MinimumLicenseStatus { get; }
    }
}
