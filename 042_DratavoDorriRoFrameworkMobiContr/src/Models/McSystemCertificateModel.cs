/*
 * Plain certificate record: data and thumbprint as strings, with the validity window as
 * NotBeforeDate and NotAfterDate.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [ExcludeFromCodeCoverage]
    public class McSystemCertificateModel
    {
        public string CertData { get; set; }

        public string ThumbPrint { get; set; }

        public DateTime NotBeforeDate { get; set; }

        public DateTime NotAfterDate { get; set; }
    }
}
