/*
 * Carries a DsClientCertificateError code alongside the message, so callers can branch on the
 * failure kind instead of parsing text.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.CommConnections.Common
{
    [ExcludeFromCodeCoverage]
    public class DsClientCertificateException : Exception
    {
        /// <summary>
        /// The later names are aliases that share values with the first eight. Comparisons match
        /// across names, but a switch cannot list two names of the same value, and ToString on such
        /// a value returns just one of its names.
        /// </summary>
        public enum DsClientCertificateError
        {
            CommonError = 0,
            DbAccessError,
            DataMissing,
            DataCorrupted,
            MobiControlConnectionDataMissing,
            LowMobiControlVersion,
            MobiControlCertSignApiFailure,
            MobiControlDsListFetchFailure,

            // Other names of the errors above, as the certificate provider names them.
            DatabaseError = DbAccessError,
            MissingCertificateDataInDb = DataMissing,
            InvalidCertificateDataInDb = DataCorrupted,
            MobiControlConnectionError = MobiControlConnectionDataMissing,
            CommunicationsError = MobiControlCertSignApiFailure,
            DeploymentServersError = MobiControlDsListFetchFailure,

            // Other names of the same errors, as the admin utility names them.
            CertificateMissing = DataMissing,
            InvalidCertificateKey = DataCorrupted,
            ConnectionError = MobiControlConnectionDataMissing,
            MissingMobiControlConnectionStringsTable = MobiControlConnectionDataMissing,
            DsCollectionError = MobiControlDsListFetchFailure
        }

        public DsClientCertificateError Error { get; }

        /// <summary>
        /// With no arguments, the error is CommonError and the message is null, so the base
        /// Exception supplies its default text.
        /// </summary>
        public DsClientCertificateException(DsClientCertificateError error = DsClientCertificateError.CommonError,
                                            string message = null)
            : base(message)
        {
            Error = error;
        }
    }
}
