using System;
using System.Globalization;
using System.Linq;
using log4net;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;

namespace Dratavo.DorriRo.Framework.SelfHost.Filters
{
    /// <summary>
    /// Refuses with 403 a call to an action whose <see cref="LicenseAuthorizeAttribute"/>s the licence
    /// status does not meet. A status meets a requirement when it is at least the lowest flag the
    /// requirement names; None asks for no check. Every attribute on the action and its controller
    /// must be met, and an action without one is not checked.
    /// </summary>
    public class LicenseValidationFilter : IAuthorizationFilter
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LicenseValidationFilter));

        public LicenseValidationFilter(Func<LicenseDetails> licenseDetails)
        {
            LicenseDetails = licenseDetails ?? throw new ArgumentNullException(nameof(licenseDetails));
        }

        private Func<LicenseDetails> LicenseDetails { get; }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            ArgumentNullException.ThrowIfNull(context);

            var requirements = context.ActionDescriptor.EndpointMetadata
                .OfType<LicenseAuthorizeAttribute>()
                .Select(attribute => attribute.MinimumLicenseStatus)
                .Where(status => status != LicenseStatus.None)
                .ToList();

            if (requirements.Count == 0)
            {
                return;
            }

            LicenseStatus? status = null;
            try
            {
                status = LicenseDetails()?.Status;
            }
            catch (Exception e)
            {
                Log.Error("Failed to read the licence", e);
            }

            if (requirements.Any(required => !IsMet(status, required)))
            {
                Log.WarnFormat("Refused {0}: licence status {1} does not meet {2}", context.ActionDescriptor.DisplayName, status, string.Join(", ", requirements));
                context.Result = new ObjectResult(string.Format(CultureInfo.InvariantCulture, "The licence status {0} does not allow this request.", status))
                {
                    StatusCode = 403
                };
            }
        }

        /// <summary>
        /// A status meets a requirement when it is at least the requirement's lowest flag.
        /// </summary>
        public static bool IsMet(LicenseStatus? status, LicenseStatus required)
        {
            var lowest = (int)required & -(int)required;
            return status is not null && (int)status.Value >= lowest;
        }
    }
}
