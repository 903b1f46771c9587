/*
 * Plain model describing a certificate: status, subject, serial, issuer, validity window,
 * template, usage, and revocation and renewal flags. Every member, including the dates and both
 * flags, is a string, so no parsing happens here.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [ExcludeFromCodeCoverage]
    public class McCertificateModel
    {
        public string Status { set; get; }

        public string SubjectName { set; get; }

        public string SerialNumber { set; get; }

        public string IssuerName { set; get; }

        public string NotBeforeDate { set; get; }

        public string NotAfterDate { set; get; }

        public string TemplateName { set; get; }

        public string Usage { set; get; }

        public string IsRevoked { set; get; }

        public string WasRenewed { set; get; }
    }
}
