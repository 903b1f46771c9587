/*
 * Edits the Location Service's primary and alternate URLs and its client certificate. On
 * ApplyChanges it writes the checked values to the location service configuration, a new server
 * certificate and the service instance repository. Host names and ports live in lazily filled
 * fields seeded from IndoorLocationServerModel.Urls, which the constructor copies from the
 * configured FQDNs. These fields carry the user's edits until apply, and the apply steps rebuild
 * Urls from them. ApplyChanges runs the primary, alternate and certificate steps in order and
 * stops at the first failure; validation and certificate errors are logged or shown in message
 * boxes and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Windows;

using Prism.Commands;
using Prism.Events;

using Dratavo.Cryptography;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.Utility.Admin.Framework.Attributes;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Helpers;
using Dratavo.DorriRo.Utility.Admin.Framework.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Providers.Certificates;

using Certificate_Resource = Dratavo.DorriRo.Utility.Admin.Framework.Properties.Resources;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels
{
    /// <summary>
    ///   View model for LocationServer Settings.
    /// </summary>
    [ExportViewModel]
    public class LocationServerViewModel : HelpDeskPageViewModel
    {
        private const string ForwardSlash = "/";

        internal readonly IServiceInstanceRepository ServiceInstanceRepository;

        private string _primaryHostName;
        private string _alternateHostName;
        /// <summary>
        /// A null value here means the port has not been read yet; the first get fills it from
        /// Urls[0].
        /// </summary>
        private int? _primaryPort;
        private int? _alternatePort;
        /// <summary>
        /// Separates "not loaded yet" from "loaded with no port", because null is a valid alternate
        /// port.
        /// </summary>
        private bool _isAlternatePortSet;

        public LocationServerViewModel(
            IEventAggregator eventAggregator,
            IMutableHelpDeskConfig mutableConfig,
            IMutableLocationServiceConfig mutableLocationServiceConfig,
            ILiveLocationServiceConfig liveLocationServiceConfig,
            Services.ILocationServiceMonitor locationServiceMonitor,
            ILocationServiceCertificateProvider locationCertificateProvider,
            IHelpdeskCertificateProvider helpDeskCertificateProvider,
            IServiceInstanceRepository serviceInstanceRepository)
            : base(eventAggregator, mutableConfig, null, null, mutableLocationServiceConfig, null, null, locationServiceMonitor, null)
        {
            LiveLocationServiceConfig = liveLocationServiceConfig;
            LocationCertificateProvider = locationCertificateProvider;
            HelpDeskCertificateProvider = helpDeskCertificateProvider;
            ServiceInstanceRepository = serviceInstanceRepository;

            // The page edits the primary and the alternate URL the service is reached at.
            IndoorLocationServerModel = new LocationServerModel
            {
                ClientCertificate = CertificateHelper.GetCertificateByThumbprint(mutableLocationServiceConfig.ClientCertificateThumbprint)
            };
            // A missing FQDN list counts as empty. Only as many entries as both Urls and the list
            // hold are copied, so extra configured FQDNs are ignored and any slots left over stay
            // as the model created them.
            var fqdns = mutableLocationServiceConfig.LocationServiceFqdns ?? new List<Uri>();
            for (int i = 0; i < IndoorLocationServerModel.Urls.Length && i < fqdns.Count; i++)
            {
                IndoorLocationServerModel.Urls[i] = fqdns[i];
            }

            GenerateClientCertificateCommand = new DelegateCommand(GenerateLocationClientCertificate);
        }

        internal string PrimaryHostName
        {
            // On the first read this falls back to the host of Urls[0], or an empty string. After
            // that it is never re-read, so rewriting Urls[0] during apply does not change it. The
            // setter raises no change notification.
            get => _primaryHostName ??= IndoorLocationServerModel.Urls[0]?.Host ?? string.Empty;
            set => _primaryHostName = value;
        }

        /// <summary>
        /// Gets the button command for Generation of Client Certificate.
        /// </summary>
        public DelegateCommandBase GenerateClientCertificateCommand { get; }

        /// <summary>
        ///   Gets or sets the Location Server Alternate Host Name.
        /// </summary>
        [RequiredIf(
            PropertyName = nameof(IsLocationServiceEnabled),
            AllowEmptyStrings = true,
            ErrorMessageResourceType = typeof(Certificate_Resource),
            ErrorMessageResourceName = nameof(Certificate_Resource.Invalid_Fqdn_Message))]
        public string LocationServiceAlternateHostName
        {
            // Works like PrimaryHostName but uses Urls[1]. A missing alternate URL gives an empty
            // string, which means there is no alternate.
            get => _alternateHostName ??= IndoorLocationServerModel.Urls[1]?.Host ?? string.Empty;

            set
            {
                // Null is turned into an empty string, so the Contains and IsNullOrWhiteSpace
                // checks in ApplyAlternateFqdnChange never see null.
                _alternateHostName = value ?? string.Empty;
                NotifyPropertyChanged(nameof(LocationServiceAlternateHostName));
            }
        }

        /// <summary>
        ///   Gets or sets the Location Server Primary Port.
        /// </summary>
        [RequiredIf(
            PropertyName = nameof(IsLocationServiceEnabled),
            AllowEmptyStrings = false,
            ErrorMessageResourceType = typeof(Certificate_Resource),
            ErrorMessageResourceName = nameof(Certificate_Resource.Invalid_Port_Message))]
        public int LocationServicePrimaryPort
        {
            get
            {
                return _primaryPort ??=
                    IndoorLocationServerModel.Urls[0] == null || IndoorLocationServerModel.Urls[0].IsDefaultPort
                        ? 9450
                        : IndoorLocationServerModel.Urls[0].Port;
            }

            set
            {
                _primaryPort = value;
                NotifyPropertyChanged(nameof(LocationServicePrimaryPort));
            }
        }

        /// <summary>
        ///   Gets or sets the Location Server Alternate Port.
        /// </summary>
        [RequiredIf(
            PropertyName = nameof(IsLocationServiceEnabled),
            AllowEmptyStrings = true,
            ErrorMessageResourceType = typeof(Certificate_Resource),
            ErrorMessageResourceName = nameof(Certificate_Resource.Invalid_Port_Message))]
        public int? LocationServiceAlternatePort
        {
            get
            {
                if (!_isAlternatePortSet)
                {
                    // Same rule as the primary port, except that a missing URL or a default port
                    // gives null, meaning no alternate port, instead of a fallback number.
                    _alternatePort = IndoorLocationServerModel.Urls[1] != null
                        && !IndoorLocationServerModel.Urls[1].IsDefaultPort
                            ? IndoorLocationServerModel.Urls[1].Port
                            : default(int?);

                    _isAlternatePortSet = true;
                }

                return _alternatePort;
            }

            set
            {
                _alternatePort = value;

                NotifyPropertyChanged(nameof(LocationServiceAlternatePort));
            }
        }

        /// <summary>
        ///   Gets or sets the path to the client certificate.
        /// </summary>
        public string ClientCertificateSubject
        {
            // Reads the certificate held in the model, so the subject, thumbprint and expiry
            // always describe the same certificate.
            get => CertificateHelper.GetCertificateName(IndoorLocationServerModel.ClientCertificate);

            set
            {
                // Looks the subject up in the local machine's personal store. Whatever comes back
                // replaces the model's certificate, and the thumbprint and expiry properties are
                // derived from it.
                var clientCertificate = CertificateHelper.FindBySubjectName(
                    value,
                    StoreName.My,
                    StoreLocation.LocalMachine,
                    false);

                IndoorLocationServerModel.ClientCertificate = clientCertificate;
                NotifyPropertyChanged(nameof(ClientCertificateSubject));
            }
        }

        /// <summary>
        ///   Gets the Thumbprint of the selected client certificate.
        /// </summary>
        public string ClientCertificateThumbprint => IndoorLocationServerModel.ClientCertificate?.Thumbprint;

        /// <summary>
        ///   Gets the Expiry Date of the selected client certificate.
        /// </summary>
        public string ClientCertificateExpiry
             => IndoorLocationServerModel.ClientCertificate?.NotAfter
                .ToString("G", CultureInfo.CurrentCulture);

        /// <summary>
        ///   Gets a value indicating whether Location Service is installed.
        /// </summary>
        public bool IsLocationServiceInstalled => LocationServiceMonitor?.IsInstalled ?? false;

        /// <summary>
        ///   Gets a value indicating whether Location Service is enabled.
        /// </summary>
        public bool IsLocationServiceEnabled => LocationServiceToggle && IsLocationServiceInstalled;

        private ILiveLocationServiceConfig LiveLocationServiceConfig { get; }
        private ILocationServiceCertificateProvider LocationCertificateProvider { get; }
        private IHelpdeskCertificateProvider HelpDeskCertificateProvider { get; }

        /// <summary>
        /// State shared by the properties, the certificate generator and the apply steps. Urls[0]
        /// is the primary URL and Urls[1] is the alternate.
        /// </summary>
        internal LocationServerModel IndoorLocationServerModel { get; }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(LocationServerViewModel));

        /// <summary>
        /// Generates the location client certificate.
        /// </summary>
        private void GenerateLocationClientCertificate()
        {
            try
            {
                // The steps run in order: generate, install, reload, refresh the view, then record
                // the thumbprint. If one throws, the steps after it are skipped; for example, a
                // failed install leaves the configured thumbprint unchanged.
                var clientCertificate = LocationCertificateProvider.GenerateNewCertificate(
                    "DRATAVO DorriRo Location Service");

                CertificateHelper.InstallCertificate(clientCertificate);

                // Reloading the certificate from the store by thumbprint makes the model hold the
                // installed copy, not the object that was generated.
                IndoorLocationServerModel.ClientCertificate = CertificateHelper.GetCertificateByThumbprint(clientCertificate.Thumbprint);

                // Refreshes every binding, so the subject, thumbprint and expiry show the new
                // certificate.
                NotifyAllPropertiesChanged();

                MutableLocationServiceConfig.SetClientCertificateThumbprint(clientCertificate.Thumbprint);

                MessageBox.Show(
                    string.Format(CultureInfo.CurrentCulture, Certificate_Resource.Certificate_Location_Client_Generate_Success),
                    string.Format(CultureInfo.CurrentCulture, Certificate_Resource.Certificate_Location_Client_Certificate_Label),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    ex.Message,
                    string.Format(CultureInfo.CurrentCulture, Certificate_Resource.Certificate_Location_Client_Certificate_Label),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Retrieves the MobiControl root cert.
        /// </summary>
        /// <returns> MobiControl root cert.</returns>
        private X509Certificate2 RetrieveMcRootCertificate()
        {
            _ = MutableConfig.ConnectionStringsConfig.ConnectionStrings["MobiControlDb"].ConnectionString;

            // The root certificate returned here is passed as the first argument when the server
            // certificate is generated in ApplyCertificateChanges.
            return HelpdeskCertificateProvider.GetMobiControlRootCertificate(LocationCertificateProvider.GetMobiControlCertData());
        }

        internal bool ApplyCertificateChanges()
        {
            try
            {
                // The binding manager is disposed when this block ends, including on the early
                // return below.
                using (new X509CertificateBindingManager())
                {
                    // Lazy filter that drops null URLs and URLs with blank hosts. It is enumerated
                    // twice: once in the comparison and once in the Select.
                    var hosts = (IndoorLocationServerModel?.Urls
                        ?? Array.Empty<Uri>())
                        .Where(u => !string.IsNullOrWhiteSpace(u?.Host));

                    if ((LiveLocationServiceConfig?.LocationServiceFqdns ?? new List<Uri>()).SequenceEqual(hosts))
                    {
                        return true;
                    }

                    var mcRootCertificate = RetrieveMcRootCertificate();

                    // The new certificate lists each remaining host name, with the ports and
                    // scheme removed.
                    CertificateHelper.InstallCertificate(
                        HelpDeskCertificateProvider.GenerateCertificate(
                            mcRootCertificate,
                            hosts.Select(u => u.Host),
                            true));
                }

                return true;
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                // Cryptographic failures get their own log text. Both catch blocks show the
                // message and then fall through to return false.
                Log.Error("A new Location Service certificate could not be generated.", ex);

                MessageBox.Show(
                    ex.Message,
                    string.Format(CultureInfo.CurrentCulture, Certificate_Resource.Certificate_Location_Server_Certificate_Label),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                Log.Error("An unknown error occured while applying Location Service certificate changes.", ex);

                MessageBox.Show(
                    ex.Message,
                    string.Format(CultureInfo.CurrentCulture, Certificate_Resource.Certificate_Location_Server_Certificate_Label),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }

            // Reached only after one of the exceptions above was caught.
            return false;
        }

        /// <inheritdoc />
        public override bool ApplyChanges()
        {
            // When the feature is off or the service is not installed, nothing is written and the
            // page reports success.
            if (!FeatureToggles.IsEnabled("LocationService") || !IsLocationServiceInstalled)
            {
                return true;
            }

            // The server id must pass ServerIdValid and also parse as an int: "12" gives 12, and
            // "abc" is rejected here.
            if (!MutableLocationServiceConfig.ServerIdValid ||
                !int.TryParse(MutableLocationServiceConfig.ServerId, out var serverId))
            {
                var message = "Could not find a valid service instance for the server id: " + MutableLocationServiceConfig.ServerId;

                Log.ErrorFormat(message);

                MessageBox.Show(
                    message,
                    string.Format(CultureInfo.CurrentCulture, Certificate_Resource.Invalid_Location_Server_Id),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                return false;
            }

            // Short-circuit order matters: the primary comes first, then the alternate, then
            // certificates, and a failure stops the later steps. The certificate step reads Urls
            // after those two steps rewrite them.
            if (!ApplyPrimaryFqdnChange()
                || !ApplyAlternateFqdnChange()
                || !ApplyCertificateChanges())
            {
                return false;
            }

            // The primary entry is always written. It is built from the edited fields, not from
            // Urls.
            var serviceInstanceFqdns = new List<ServiceInstanceDns>
            {
                new()
                {
                    ServiceInstanceId = serverId,
                    HostName = PrimaryHostName,
                    Port = LocationServicePrimaryPort,
                },
            };

            // By this point ApplyAlternateFqdnChange has rejected a host without a port and a port
            // without a host, so the alternate is either complete or absent.
            if (!string.IsNullOrWhiteSpace(LocationServiceAlternateHostName) &&
                LocationServiceAlternatePort != null)
            {
                serviceInstanceFqdns.Add(new ServiceInstanceDns
                {
                    ServiceInstanceId = serverId,
                    HostName = LocationServiceAlternateHostName,
                    Port = (int)LocationServiceAlternatePort,
                });
            }

            // This call is outside any try block, so an exception it throws goes to the caller.
            ServiceInstanceRepository.UpdateDnses(serverId, serviceInstanceFqdns);

            return true;
        }

        private bool ApplyPrimaryFqdnChange()
        {
            if (!IsPropertyValid(nameof(PrimaryHostName))
                || !IsPropertyValid(nameof(LocationServicePrimaryPort)))
            {
                return false;
            }

            // The primary port must be between 1024 and 65535: 9450 passes, while 443 and 70000
            // are rejected.
            if (LocationServicePrimaryPort is < 1024 or > 65535)
            {
                var message = $"Invalid Port Number for Location Server Comm Port: {LocationServicePrimaryPort}";

                Log.Debug(message);

                MessageBox.Show(
                message,
                string.Format(CultureInfo.CurrentCulture, Certificate_Resource.Invalid_Location_Server_Port_Changes),
                MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            if ((PrimaryHostName.Contains(ForwardSlash)) || (!Uri.TryCreate($"{Uri.UriSchemeHttps}://{PrimaryHostName}:{LocationServicePrimaryPort}", UriKind.Absolute, out var updatedPrimaryFqdn)))
            {
                MessageBox.Show(
                    "Invalid host name for Location Service Primary FQDNs: " + PrimaryHostName,
                    string.Format(CultureInfo.CurrentCulture, Certificate_Resource.Invalid_Location_Service_Fqdn_Changes),
                    MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            // Only the model is updated here. The configuration is written in
            // ApplyAlternateFqdnChange, so if the alternate step fails, the new primary URL is not
            // saved to the configuration.
            IndoorLocationServerModel.Urls[0] = updatedPrimaryFqdn;

            return true;
        }

        private bool ApplyAlternateFqdnChange()
        {
            if (!IsPropertyValid(nameof(LocationServiceAlternateHostName)) ||
                !IsPropertyValid(nameof(LocationServiceAlternatePort)))
            {
                return false;
            }

            // The XOR catches a host without a port and a port without a host. Example: host
            // "srv02" with a null port gives false ^ true, so it is rejected; an empty host with a
            // null port gives true ^ true, so it passes.
            if (LocationServiceAlternateHostName.Contains(ForwardSlash)
                || (string.IsNullOrWhiteSpace(LocationServiceAlternateHostName) ^ !LocationServiceAlternatePort.HasValue))
            {
                var message = "If Location Service Alternate FQDN is required, set both host name and port";

                Log.Debug(message);

                MessageBox.Show(
                message,
                string.Format(CultureInfo.CurrentCulture, Certificate_Resource.Invalid_Location_Service_Fqdn_Changes),
                MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            // A null port does not match this pattern, so having no alternate skips the range
            // check.
            if (LocationServiceAlternatePort is < 1024 or > 65535)
            {
                var message = $"Invalid Port Number for Location Server Alternate Comm Port: {LocationServiceAlternatePort}";

                Log.Debug(message);

                MessageBox.Show(
                message,
                string.Format(CultureInfo.CurrentCulture, Certificate_Resource.Invalid_Location_Server_Port_Changes),
                MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            // Stays null when there is no alternate host, which clears Urls[1].
            Uri updatedSecondaryFqdn = null;
            if (!string.IsNullOrWhiteSpace(LocationServiceAlternateHostName))
            {
                if (!Uri.TryCreate($"{Uri.UriSchemeHttps}://{LocationServiceAlternateHostName}:{LocationServiceAlternatePort}", UriKind.Absolute, out updatedSecondaryFqdn))
                {
                    var message = "Invalid FQDN for Location Service FQDNs: " + LocationServiceAlternateHostName;
                    Log.Debug(message);

                    MessageBox.Show(
                    message,
                    string.Format(CultureInfo.CurrentCulture, Certificate_Resource.Invalid_Location_Service_Fqdn_Changes),
                    MessageBoxButton.OK, MessageBoxImage.Error);

                    return false;
                }
            }

            IndoorLocationServerModel.Urls[1] = updatedSecondaryFqdn;

            // Writes the whole Urls array to the configuration, including the primary URL set in
            // the previous step.
            MutableLocationServiceConfig.SetLocationServiceFqdns(IndoorLocationServerModel.Urls);

            return true;
        }
    }
}
