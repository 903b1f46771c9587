using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text;
using System.Windows;
using log4net;
using Prism.Commands;
using Prism.Events;
using Dratavo.Cryptography;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Providers;
using Dratavo.DorriRo.Framework.Security.Formats;
using Dratavo.DorriRo.Framework.Security.Helpers;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.SystemManagement.Database.Interface;
using Dratavo.DorriRo.Utility.Admin.Framework.Attributes;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Data;
using Dratavo.DorriRo.Utility.Admin.Framework.DataProvider;
using Dratavo.DorriRo.Utility.Admin.Framework.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;
using Dratavo.DorriRo.Utility.Admin.Framework.Providers;
using Dratavo.DorriRo.Utility.Admin.Framework.Providers.Certificates;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using Dratavo.DorriRo.Utility.Admin.Framework.Tests;
using Dratavo.DorriRo.Utility.Admin.Framework.UserControls;
using static Dratavo.DorriRo.Utility.Admin.Framework.DataProvider.DorriRoDataProvider;
using DatabaseSettingsModel = Dratavo.DorriRo.Utility.Admin.Framework.Models.DatabaseSettingsModel;
using MessageBox = System.Windows.MessageBox;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;

/// <summary>
/// Represents DorriRo Service settings view model
/// </summary>
[ExportViewModel]
public class DorriRoServiceSettingsViewModel : HelpDeskPageViewModel
{
    private const string TextBoxStyle = nameof(TextBoxStyle);
    private const string TextBoxErrorStyle = nameof(TextBoxErrorStyle);
    private const string SystemConnectionStringName = "SystemDatabaseConnection";
    private const string RcConnectionStringName = "RemoteControlDatabaseConnection";
    private const string McConnectionStringName = "MobiControlDb";

    private static readonly ILog Log = LogManager.GetLogger(typeof(DorriRoServiceSettingsViewModel));

    private string _httpsPort;
    private string _commPort;
    private X509Certificate2 _certificate;
    private string _certificateName = string.Empty;
    private Style _certificateNameStyle;
    private bool _changeCertificateButtonsEnabled;
    private Visibility _warningVisibility;
    private Visibility _viewCertificateDetailsVisibility;
    private bool _hasImportedCertificate;
    private bool _isRefreshRcCertificateButtonEnabled;
    private StatusInfo _refreshRcCertificateStatus;
    private bool _isRefreshDsCertificateButtonEnabled;
    private StatusInfo _refreshDsCertificateStatus;
    private bool _refreshStorageFolderInMcButtonEnabled;
    private bool _isDbVerificationSuccessful;
    private string _apiClientName;
    private string _apiClientRedirectUrl;
    private int _selectedApiClientIndex = -1;
    private readonly SynchronizationContext _syncContext = SynchronizationContext.Current;
    private readonly Window _ownerWindow = Application.Current.MainWindow;
    private readonly List<ApiClientGrantTypes> _apiClientGrantTypes;

    /// <summary>
    /// Describes type of the API client.
    /// </summary>
    private enum ApiClientType
    {
        ApiClient,
        BrowserClient,
        CrossSystemClient
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DorriRoServiceSettingsViewModel"/> class.
    /// </summary>
    public DorriRoServiceSettingsViewModel(IEventAggregator eventAggregator,
        IMutableHelpDeskConfig mutableConfig,
        ILiveHelpDeskConfig liveConfig,
        IMutableTunnelConfig mutableTunnelConfig,
        ILiveTunnelConfig liveTunnelConfig,
        IMutableLocationServiceConfig mutableLocationServiceConfig,
        IHelpDeskServiceMonitor serviceMonitor,
        IReadOnlyHostProvider readOnlyHostProvider,
        IEncryptionManager encryptionManager,
        IDsClientCertificateProvider dsClientCertificateProvider,
        IHelpdeskCertificateProvider certificateProvider)
        : base(eventAggregator, mutableConfig, mutableTunnelConfig, null, mutableLocationServiceConfig, serviceMonitor, null, null, null)
    {
        ArgumentNullException.ThrowIfNull(mutableConfig, nameof(mutableConfig));
        ArgumentNullException.ThrowIfNull(certificateProvider, nameof(certificateProvider));

        LiveConfig = liveConfig;
        LiveTunnelConfig = liveTunnelConfig;

        _httpsPort = mutableConfig.HttpsPort.ToString();
        _commPort = mutableConfig.CommPort.ToString();
        // Ports conflict when the tunnel config's HTTPS port differs from the live port.
        // OnModelReloaded recomputes this.
        ConflictingPorts = LiveTunnelConfig != null && LiveTunnelConfig.HttpsPort != LiveConfig.HttpsPort;

        HelpDeskServiceHealthCheck = new HealthCheck();
        WebConsoleHealthCheck = new HealthCheck();
        TunnelServiceHealthCheck = new HealthCheck();
        KeysHealthCheck = new HealthCheck();
        CertificateHealthCheck = new HealthCheck();
        DsCertificateHealthCheck = new HealthCheck();
        DatabaseStatusInfo = new HealthCheck();
        EncryptionKeysStatusInfo = new HealthCheck();
        ServicesStatusInfo = new HealthCheck();

        ReadOnlyHostProvider = readOnlyHostProvider;

        RunPortTestCommand = new DelegateCommand(() => { _ = OnRunPortTest(); });

        RegenerateKeysCommand = new DelegateCommand(() => { _ = OnRegenerateKeys(); });
        RunKeysTestCommand = new DelegateCommand(() => { _ = OnRunKeysTest(); });

        RefreshRcCertificateCommand = new DelegateCommand(() => { _ = OnRefreshRcCertificate(); });
        _isRefreshRcCertificateButtonEnabled = true;
        _refreshRcCertificateStatus = new StatusInfo { StatusState = StatusState.None };

        GenerateDsCertificateCommand = new DelegateCommand(() => { _ = OnGenerateDsCertificate(); });
        _isRefreshDsCertificateButtonEnabled = true;
        _refreshDsCertificateStatus = new StatusInfo { StatusState = StatusState.None };

        ChangeCertificateCommand = new DelegateCommand(ChangeCertificate);
        ViewCertificateDetailsCommand = new DelegateCommand(ViewCertificateDetails);
        RunCertificatesTestCommand = new DelegateCommand(() => { _ = OnRunCertificatesTest(); });
        RunDsCertificateTestCommand = new DelegateCommand(() => { _ = OnRunDsCertificateTest(); });

        RunDbTestCommand = new DelegateCommand(() => { _ = OnRunDbTest(); });

        GenerateApiCredentials = new DelegateCommand(() => { _ = OnGenerateApiCredentials(); });
        _refreshStorageFolderInMcButtonEnabled = true;
        RefreshStorageFolderInMc = new DelegateCommand(() => { _ = OnRefreshStorageFolderInMc(); });
        GenerateRdpCredentialsCommand = new DelegateCommand(() => { OnGenerateRdpCredentials(); });

        ForceKeyRegeneration = false;
        EncryptionManager = encryptionManager;
        RegenerateKeyInProgress = false;

        CertificateProvider = certificateProvider;
        LoadCurrentCertificate();

        DsClientCertificateProvider = dsClientCertificateProvider;
        MobiControlVersionIsGoodForAttachments = DsClientCertificateProvider.CheckMobiControlVersion(true);

        TestPortStatus = new TestStartStopStatus();
        TestKeysStatus = new TestStartStopStatus();
        TestCertificatesStatus = new TestStartStopStatus();
        TestDsCertificateStatus = new TestStartStopStatus();
        TestDbStatus = new TestStartStopStatus();

        // The next two lists are filled by inserting at each enum value in order. Each list index
        // must equal the ApiClientType value, so an enum member added without matching Inserts
        // breaks the index lookups.
        int count = Enum.GetNames(typeof(ApiClientType)).Length;

        ApiClientTypes = new List<string>(count);
        ApiClientTypes.Insert((int)ApiClientType.ApiClient, Resources.AddApiClient_ClientType_ApiClient);
        ApiClientTypes.Insert((int)ApiClientType.BrowserClient, Resources.AddApiClient_ClientType_BrowserClient);
        ApiClientTypes.Insert((int)ApiClientType.CrossSystemClient, Resources.AddApiClient_ClientType_CrossSystemClient);

        _apiClientGrantTypes = new List<ApiClientGrantTypes>(count);
        _apiClientGrantTypes.Insert((int)ApiClientType.ApiClient, ApiClientGrantTypes.ResourceOwnerPasswordAndClientCredentials);
        _apiClientGrantTypes.Insert((int)ApiClientType.BrowserClient, ApiClientGrantTypes.AuthorizationCodeWithPkce);
        _apiClientGrantTypes.Insert((int)ApiClientType.CrossSystemClient, ApiClientGrantTypes.ClientCredentials);
    }

    /// <summary>
    /// Gets Health Check related to HealthDeckService
    /// </summary>
    public HealthCheck HelpDeskServiceHealthCheck{ get; }

    /// <summary>
    /// Gets Health Check related to WebConsole
    /// </summary>
    public HealthCheck WebConsoleHealthCheck { get; }

    /// <summary>
    /// Gets Health Check related to Tunnel Service
    /// </summary>
    public HealthCheck TunnelServiceHealthCheck { get; }

    /// <summary>
    /// Gets Health Check related to Encryption Keys
    /// </summary>
    public HealthCheck KeysHealthCheck { get; }

    /// <summary>
    /// Gets Health Check related to Certificate
    /// </summary>
    public HealthCheck CertificateHealthCheck { get; }

    /// <summary>
    /// Gets Health Check related to DsCertificate
    /// </summary>
    public HealthCheck DsCertificateHealthCheck { get; }
    /// <summary>
    /// Gets and Set Health Check related to Database
    /// </summary>
    public HealthCheck DatabaseStatusInfo {get; set;}

    /// <summary>
    /// Gets and Set Health Check related to Encryption Keys
    /// </summary>
    public HealthCheck EncryptionKeysStatusInfo {get; set;}

    /// <summary>
    /// Gets and Set Health Check related to services
    /// </summary>
    public HealthCheck ServicesStatusInfo {get; set;}

 
    /// <summary>
    /// Gets the command to run port test.
    /// </summary>
    public DelegateCommandBase RunPortTestCommand { get; }

    /// <summary>
    /// Gets the status of running port test
    /// </summary>
    public TestStartStopStatus TestPortStatus { get; }

    /// <summary>
    /// Gets the command to regenerate keys.
    /// </summary>
    public DelegateCommandBase RegenerateKeysCommand { get; }

    /// <summary>
    /// Gets the command to run keys test.
    /// </summary>
    public DelegateCommand RunKeysTestCommand { get; }

    /// <summary>
    /// Gets the status of run keys test.
    /// </summary>
    public TestStartStopStatus TestKeysStatus { get; }

    /// <summary>
    /// Gets the command to change certificate.
    /// </summary>
    public DelegateCommandBase ChangeCertificateCommand { get; }

    /// <summary>
    /// Gets the command to view certificate details.
    /// </summary>
    public DelegateCommandBase ViewCertificateDetailsCommand { get; }

    /// <summary>
    /// Gets the command to run certificate test.
    /// </summary>
    public DelegateCommandBase RunCertificatesTestCommand { get; }

    /// <summary>
    /// Gets the command to refresh HelpDesk certificates in RC library.
    /// </summary>
    public DelegateCommandBase RefreshRcCertificateCommand { get; }

    /// <summary>
    /// Gets the command to generate a new DS client certificate.
    /// </summary>
    public DelegateCommand GenerateDsCertificateCommand { get; }

    /// <summary>
    /// Gets the command to run DS certificate test.
    /// </summary>
    public DelegateCommand RunDsCertificateTestCommand { get; }

    /// <summary>
    /// Gets the test start status for certificates.
    /// </summary>
    public TestStartStopStatus TestCertificatesStatus { get; }

    /// <summary>
    /// Gets the test start status for DS certificates.
    /// </summary>
    public TestStartStopStatus TestDsCertificateStatus { get; }

    /// <summary>
    /// Gets the command to run database connection test.
    /// </summary>
    public DelegateCommand RunDbTestCommand { get; }

    /// <summary>
    /// Gets the command to generate API credentials.
    /// </summary>
    public DelegateCommand GenerateApiCredentials { get; }

    /// <summary>
    /// Gets the command to refresh storage folder configuration
    /// </summary>
    public DelegateCommand RefreshStorageFolderInMc { get; }

    /// <summary>
    /// Gets the command to generate RDP credentials for use on Linux Endpoints
    /// </summary>
    public DelegateCommand GenerateRdpCredentialsCommand { get; }

    /// <summary>
    /// Gets or sets the HTTPS port.
    /// </summary>
    [RequiredIf(PropertyName = nameof(IsPortRequired),
        DesiredPropertyValue = true,
        AllowEmptyStrings = false,
        ErrorMessageResourceName = nameof(Resources.Invalid_Port_Message),
        ErrorMessageResourceType = typeof(Resources)
    )]
    [RangeIf(nameof(IsPortRequired), true, 1, 65535,
        ErrorMessageResourceName = nameof(Resources.Invalid_Port_Message),
        ErrorMessageResourceType = typeof(Resources)
    )]
    public string HttpsPort
    {
        get => _httpsPort;

        set
        {
            if (_httpsPort != value)
            {
                _httpsPort = value;

                NotifyPropertyChanged(nameof(HttpsPort));
            }
        }
    }

    /// <summary>
    /// Gets or sets the communication port.
    /// </summary>
    [RequiredIf(PropertyName = nameof(IsPortRequired),
        DesiredPropertyValue = true,
        AllowEmptyStrings = false,
        ErrorMessageResourceName = nameof(Resources.Invalid_Port_Message),
        ErrorMessageResourceType = typeof(Resources)
    )]
    [RangeIf(nameof(IsPortRequired), true, 1, 65535,
        ErrorMessageResourceName = nameof(Resources.Invalid_Port_Message),
        ErrorMessageResourceType = typeof(Resources)
    )]
    public string CommPort
    {
        get => _commPort;

        set
        {
            if (_commPort != value)
            {
                _commPort = value;

                NotifyPropertyChanged(nameof(CommPort));
            }
        }
    }

    /// <summary>
    /// Gets the conflicting ports warning visibility.
    /// </summary>
    public Visibility ConflictingPortsWarningVisibility => ConflictingPorts ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Gets the list of multihost available hosts.
    /// </summary>
    public IEnumerable<HostModel> AvailableHosts => ReadOnlyHostProvider.GetHosts(true, false);

    /// <summary>
    /// Determines whether enable regenerate key action control.
    /// </summary>
    public bool EnableRegenerateKeyAction => !RegenerateKeyInProgress;

    /// <summary>
    /// Gets or sets a value indicating whether force key regeneration.
    /// </summary>
    public bool ForceKeyRegeneration { get; set; }

    /// <summary>
    /// Gets the current certificate of the HelpDesk service.
    /// </summary>
    public string CertificateName
    {
        get => !string.IsNullOrEmpty(_certificateName) ? _certificateName : Resources.Certificate_Name_Empty;

        private set
        {
            if (!string.Equals(value, _certificateName, StringComparison.OrdinalIgnoreCase))
            {
                _certificateName = value;

                NotifyPropertyChanged(nameof(CertificateName));
            }
        }
    }

    private X509Certificate2 Certificate
    {
        get => _certificate;

        set
        {
            _certificate = value;

            // Every time the certificate is assigned, the certificate is validated and the name
            // and style shown to the user are refreshed.
            UpdateCurrentCertificateName();
        }
    }

    /// <summary>
    /// Gets the style for the certificate name based on validity of the certificate.
    /// </summary>
    public Style CertificateNameStyle
    {
        get => _certificateNameStyle;

        private set
        {
            if (!Equals(_certificateNameStyle, value))
            {
                _certificateNameStyle = value;

                NotifyPropertyChanged(nameof(CertificateNameStyle));
            }
        }
    }

    /// <summary>
    /// Gets the value whether the buttons for change certificate dialog are enabled,.
    /// </summary>
    public bool ChangeCertificateButtonsEnabled
    {
        get => _changeCertificateButtonsEnabled;

        private set
        {
            if (_changeCertificateButtonsEnabled != value)
            {
                _changeCertificateButtonsEnabled = value;

                NotifyPropertyChanged(nameof(ChangeCertificateButtonsEnabled));
            }
        }
    }

    /// <summary>
    /// Gets the value whether the view details button is visible.
    /// </summary>
    public Visibility ViewCertificateDetailsVisibility
    {
        get => _viewCertificateDetailsVisibility;

        private set
        {
            if (_viewCertificateDetailsVisibility != value)
            {
                _viewCertificateDetailsVisibility = value;

                NotifyPropertyChanged(nameof(ViewCertificateDetailsVisibility));
            }
        }
    }

    /// <summary>
    /// Gets the conflicting certificate warning visibility.
    /// </summary>
    public Visibility ConflictingCertificateWarningVisibility
    {
        get => _warningVisibility;

        set
        {
            if (value != _warningVisibility)
            {
                _warningVisibility = value;

                NotifyPropertyChanged(nameof(ConflictingCertificateWarningMessage));
                NotifyPropertyChanged(nameof(ConflictingCertificateWarningVisibility));
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the button for refreshing RC certificates is enabled
    /// </summary>
    public bool IsRefreshRcCertificateButtonEnabled
    {
        get => _isRefreshRcCertificateButtonEnabled;

        set
        {
            if (value != _isRefreshRcCertificateButtonEnabled)
            {
                _isRefreshRcCertificateButtonEnabled = value;

                NotifyPropertyChanged(nameof(IsRefreshRcCertificateButtonEnabled));
            }
        }
    }

    /// <summary>
    /// Gets or sets the status of the OnRefreshRcCertificate command
    /// </summary>
    public StatusInfo RefreshRcCertificateStatus
    {
        get => _refreshRcCertificateStatus;

        set
        {
            if (value != _refreshRcCertificateStatus)
            {
                _refreshRcCertificateStatus = value;
                NotifyPropertyChanged(nameof(RefreshRcCertificateStatus));
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the button for generating a new DS client certificate is enabled
    /// </summary>
    public bool IsRefreshDsCertificateButtonEnabled
    {
        get => _isRefreshDsCertificateButtonEnabled;

        set
        {
            if (value != _isRefreshDsCertificateButtonEnabled)
            {
                _isRefreshDsCertificateButtonEnabled = value;

                NotifyPropertyChanged(nameof(IsRefreshDsCertificateButtonEnabled));
            }
        }
    }

    /// <summary>
    /// Gets or sets the status of the OnGenerateDsCertificate command
    /// </summary>
    public StatusInfo GenerateDsCertificateStatus
    {
        get => _refreshDsCertificateStatus;

        set
        {
            if (value != _refreshDsCertificateStatus)
            {
                _refreshDsCertificateStatus = value;
                NotifyPropertyChanged(nameof(GenerateDsCertificateStatus));
            }
        }
    }

    /// <summary>
    /// When true the version of MobiControl is new enough to support attachments
    /// </summary>
    public bool MobiControlVersionIsGoodForAttachments { get; }

    /// <summary>
    /// Gets or sets a value indicating whether the button for refreshing storage folder in MC is enabled
    /// </summary>
    public bool RefreshStorageFolderInMcButtonEnabled
    {
        get => _refreshStorageFolderInMcButtonEnabled;

        set
        {
            if (value != _refreshStorageFolderInMcButtonEnabled)
            {
                _refreshStorageFolderInMcButtonEnabled = value;

                NotifyPropertyChanged(nameof(RefreshStorageFolderInMcButtonEnabled));
            }
        }
    }

    /// <summary>
    /// Gets the conflicting certificate warning message.
    /// </summary>
    public string ConflictingCertificateWarningMessage =>
        string.Format(CultureInfo.CurrentCulture, Resources.Certificate_Conflict_Warning, MutableConfig.HttpsPort);

    /// <summary>
    /// Gets or sets the database Settings: Server name.
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(Resources.RequiredFieldError),
        ErrorMessageResourceType = typeof(Resources))]
    public string? DbServerName
    {
        get => this.MutableConfig.DatabaseSettings?.ServerName;
        set
        {
            // The setting is written to both the helpdesk config and the location-service config,
            // so the two databases stay aligned. This throws if DatabaseSettings is null, although
            // the getter allows null.
            this.MutableConfig.DatabaseSettings.ServerName = value;
            this.MutableLocationServiceConfig.DatabaseSettings.ServerName = value;
            NotifyPropertyChanged(nameof(DbServerName));
            this.ResetDbVerificationStatus();
        }
    }

    /// <summary>
    /// Gets or sets the database Settings: Use Windows Authentication.
    /// </summary>
    public bool? DbUseWindowsAuthentication
    {
        get => this.MutableConfig.DatabaseSettings?.UseWindowsAuthentication;
        set
        {
            // A null value from the binding is stored as false.
            this.MutableConfig.DatabaseSettings.UseWindowsAuthentication = value.GetValueOrDefault();
            this.MutableLocationServiceConfig.DatabaseSettings.UseWindowsAuthentication = value.GetValueOrDefault();
            NotifyPropertyChanged(nameof(DbUseWindowsAuthentication));
            NotifyPropertyChanged(nameof(DbUserName));
            NotifyPropertyChanged(nameof(DbPassword));
            this.ResetDbVerificationStatus();
        }
    }

    /// <summary>
    /// Gets or sets the database Settings: User Name.
    /// </summary>
    [RequiredIf(PropertyName = nameof(DbUseWindowsAuthentication),
        DesiredPropertyValue = false,
        AllowEmptyStrings = false,
        ErrorMessageResourceName = nameof(Resources.RequiredFieldError),
        ErrorMessageResourceType = typeof(Resources)
    )]
    public string? DbUserName
    {
        get => this.MutableConfig.DatabaseSettings?.Username;
        set
        {
            this.MutableConfig.DatabaseSettings.Username = value;
            this.MutableLocationServiceConfig.DatabaseSettings.Username = value;
            NotifyPropertyChanged(nameof(DbUserName));
            this.ResetDbVerificationStatus();
        }
    }

    /// <summary>
    /// Gets or sets the database Settings: Password.
    /// </summary>
    [RequiredIf(PropertyName = nameof(DbUseWindowsAuthentication),
        DesiredPropertyValue = false,
        AllowEmptyStrings = false,
        ErrorMessageResourceName = nameof(Resources.RequiredFieldError),
        ErrorMessageResourceType = typeof(Resources)
    )]
    public string? DbPassword
    {
        get => this.MutableConfig.DatabaseSettings?.Password;
        set
        {
            this.MutableConfig.DatabaseSettings.Password = value;
            this.MutableLocationServiceConfig.DatabaseSettings.Password = value;
            NotifyPropertyChanged(nameof(DbPassword));
            this.ResetDbVerificationStatus();
        }
    }

    /// <summary>
    /// Gets or sets the database Settings: Use Single Database.
    /// </summary>
    public bool? DbUseSingleDatabase
    {
        get => this.MutableConfig.DatabaseSettings?.UseSingleDatabase;
        set
        {
            this.MutableConfig.DatabaseSettings.UseSingleDatabase = value.GetValueOrDefault();
            this.MutableLocationServiceConfig.DatabaseSettings.UseSingleDatabase = value.GetValueOrDefault();
            NotifyPropertyChanged(nameof(DbUseSingleDatabase));
            this.ResetDbVerificationStatus();
        }
    }

    /// <summary>
    /// Gets or sets the database Settings: Prefix.
    /// </summary>
    public string? DbPrefix
    {
        get => this.MutableConfig.DatabaseSettings?.Prefix;
        set
        {
            this.MutableConfig.DatabaseSettings.Prefix = value;
            this.MutableLocationServiceConfig.DatabaseSettings.Prefix = value;
            NotifyPropertyChanged(nameof(DbPrefix));
            this.ResetDbVerificationStatus();
        }
    }

    /// <summary>
    /// Gets or sets the value indicating if verification of test connection is successful.
    /// </summary>
    public bool IsDbVerificationSuccessful
    {
        get => this._isDbVerificationSuccessful;
        set
        {
            this._isDbVerificationSuccessful = value;
            this.NotifyPropertyChanged(nameof(IsDbVerificationSuccessful));
        }
    }

    /// <summary>
    /// Gets the class containing the status (not running, running or error) of the database test connection.
    /// </summary>
    public TestStartStopStatus TestDbStatus { get; }

    /// <summary>
    /// Gets or sets a value indicating whether disable DorriRo Chat Admin.
    /// </summary>
    public bool ChatAdminDisabled
    {
        get => MutableConfig.ChatAdminDisabled;
        set
        {
            var messageBoxResult = MessageBoxResult.Yes;

            // A confirmation is asked only when the new value differs from the live setting. Going
            // back to the live value needs no prompt.
            if (value != LiveConfig.ChatAdminDisabled)
            {
                messageBoxResult = MessageBox.Show(value ? Resources.ChatAdminDisabledwarningDescriptionDisable : Resources.ChatAdminDisabledwarningDescriptionEnable,
                    Resources.ChatAdminDisabledWarningCaption,
                    MessageBoxButton.YesNo, MessageBoxImage.Question);
            }

            // If the user declines, the config is not changed. No notification is raised either,
            // so a bound control may still show the value it was set to.
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                MutableConfig.ChatAdminDisabled = value;
                NotifyPropertyChanged(nameof(ChatAdminDisabled));
            }
        }
    }

    /// <summary>
    /// Gets or sets the Api Client types.
    /// </summary>
    public List<string> ApiClientTypes { get; private set; }

    /// <summary>
    /// Gets or sets the Api Client type.
    /// </summary>
    public string SelectedApiClientType
    {
        get
        {
            if (_selectedApiClientIndex >= 0 && _selectedApiClientIndex < ApiClientTypes.Count)
            {
                return ApiClientTypes[_selectedApiClientIndex];
            }

            return string.Empty;
        }

        set
        {
            // A value not found in the list gives -1, which clears the selection and disables the
            // dependent inputs.
            int index = ApiClientTypes.FindIndex(x => x == value);

            if (index != _selectedApiClientIndex)
            {
                _selectedApiClientIndex = index;

                NotifyPropertyChanged(nameof(SelectedApiClientType));
                NotifyPropertyChanged(nameof(ApiClientNameEnabled));
                NotifyPropertyChanged(nameof(ApiClientRedirectUrl));
                NotifyPropertyChanged(nameof(ApiClientRedirectUrlEnabled));
                NotifyPropertyChanged(nameof(GenerateApiCredentialsEnabled));
            }
        }
    }

    /// <summary>
    /// Gets or sets the Api Client Name.
    /// </summary>
    public string ApiClientName
    {
        get => _apiClientName;
        set
        {
            if (_apiClientName != value)
            {
                _apiClientName = value;

                NotifyPropertyChanged(nameof(ApiClientName));
                NotifyPropertyChanged(nameof(GenerateApiCredentialsEnabled));
            }
        }
    }

    /// <summary>
    /// Gets or sets the API client default redirect url for PKCE pattern.
    /// </summary>
    public string ApiClientRedirectUrl
    {
        // Hides a URL that was typed earlier once the type is switched to ApiClient, so that type
        // stores an empty redirect.
        get => ApiClientRedirectUrlEnabled ? _apiClientRedirectUrl : string.Empty;
        set
        {
            if (_apiClientRedirectUrl != value)
            {
                _apiClientRedirectUrl = value;

                NotifyPropertyChanged(nameof(ApiClientRedirectUrl));
                NotifyPropertyChanged(nameof(GenerateApiCredentialsEnabled));
            }
        }
    }
    /// <summary>
    /// Gets a value indicating whether the Api Client Name is enabled.
    /// </summary>
    public bool ApiClientNameEnabled => _selectedApiClientIndex >= 0;

    /// <summary>
    /// Gets a value indicating whether the Api Client Redirect URL is enabled.
    /// </summary>
    public bool ApiClientRedirectUrlEnabled => _selectedApiClientIndex >= (int)ApiClientType.BrowserClient;

    /// <summary>
    /// Gets a value indicating whether API credentials can be generated.
    /// </summary>
    public bool GenerateApiCredentialsEnabled
    {
        get
        {
            // A name is always required. A redirect URL is required for every type except
            // ApiClient.
            return _selectedApiClientIndex >= 0 && !string.IsNullOrEmpty(_apiClientName) && (!string.IsNullOrEmpty(_apiClientRedirectUrl) || _selectedApiClientIndex == (int)ApiClientType.ApiClient);
        }
    }

    /// <summary>
    /// Gets or sets the storage folder name
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(Resources.RequiredFieldError),
        ErrorMessageResourceType = typeof(Resources))]
    public string? StorageFolder
    {
        get => MutableConfig.StorageFolderDetails.StorageFolder;
        set
        {
            if (MutableConfig.StorageFolderDetails.StorageFolder != value)
            {
                MutableConfig.StorageFolderDetails.StorageFolder = value;

                NotifyPropertyChanged(nameof(StorageFolder));
            }
        }
    }

    /// <summary>
    /// Gets or sets value indicating whether use of credentials for storage sharefolder is enabled
    /// </summary>
    public bool StorageFolderCredentialsEnabled
    {
        get => MutableConfig.StorageFolderDetails.CredentialsEnabled;
        set
        {
            if (MutableConfig.StorageFolderDetails.CredentialsEnabled != value)
            {
                MutableConfig.StorageFolderDetails.CredentialsEnabled = value;

                NotifyPropertyChanged(nameof(StorageFolderCredentialsEnabled));
                NotifyPropertyChanged(nameof(StorageFolderUserName));
                NotifyPropertyChanged(nameof(StorageFolderPassword));
            }
        }
    }

    /// <summary>
    /// Gets or sets the username of the account with permissions to access the storage folder share in agent or agentless mode
    /// </summary>
    [RequiredIf(PropertyName = nameof(StorageFolderCredentialsEnabled),
        DesiredPropertyValue = true,
        AllowEmptyStrings = false,
        ErrorMessageResourceName = nameof(Resources.RequiredFieldError),
        ErrorMessageResourceType = typeof(Resources)
    )]
    public string? StorageFolderUserName
    {
        get => MutableConfig.StorageFolderDetails.UserName;
        set
        {
            if (MutableConfig.StorageFolderDetails.UserName != value)
            {
                MutableConfig.StorageFolderDetails.UserName = value;

                NotifyPropertyChanged(nameof(StorageFolderUserName));
            }
        }
    }

    /// <summary>
    /// Gets or sets the password of the account with permissions to access the storage folder share in agentless mode
    /// </summary>
    [RequiredIf(PropertyName = nameof(StorageFolderCredentialsEnabled),
        DesiredPropertyValue = true,
        AllowEmptyStrings = false,
        ErrorMessageResourceName = nameof(Resources.RequiredFieldError),
        ErrorMessageResourceType = typeof(Resources)
    )]
    public string? StorageFolderPassword
    {
        get => MutableConfig.StorageFolderDetails.Password;
        set
        {
            if (MutableConfig.StorageFolderDetails.Password != value)
            {
                MutableConfig.StorageFolderDetails.Password = value;

                NotifyPropertyChanged(nameof(StorageFolderPassword));
            }
        }
    }

    /// <summary>
    /// Gets or sets the cache storage.
    /// </summary>
    public static ICacheStorage Cache { get; set; }

    /// <summary>
    /// The live (previous) config. This is initialized after the page is loaded and on model initialization.
    /// It is updated on applying changes and on reloading the model.
    /// </summary>
    private ILiveHelpDeskConfig LiveConfig { get; }

    /// <summary>
    /// Gets or sets a value indicating whether ports are conflicting.
    /// </summary>
    private bool ConflictingPorts{ get; set; }

    /// <summary>
    /// The live (previous) HostDeck Tunnel config.
    /// </summary>
    private ILiveTunnelConfig LiveTunnelConfig { get; }

    /// <summary>
    /// Gets the read-only host provider.
    /// </summary>
    private IReadOnlyHostProvider ReadOnlyHostProvider { get; }

    /// <summary>
    /// Gets or sets a value indicating whether regenerate key is in progress.
    /// </summary>
    private bool RegenerateKeyInProgress { get; set; }

    private IHelpdeskCertificateProvider CertificateProvider { get; }

    private IEncryptionManager EncryptionManager { get; }

    private IDsClientCertificateProvider DsClientCertificateProvider { get; }

    /// <summary>
    /// Gets or sets a value indicating whether the database settings have to be verified before applying.
    /// </summary>
    private bool IsDbVerificationRequired { get; set; }

    /// <summary>
    /// Gets or sets the result of the last database settings verification.
    /// </summary>
    private HealthCheckResult? DbVerificationResult { get; set; }

    /// <summary>
    /// Gets a value indicating whether the HelpDesk service is installed.
    /// </summary>
    public bool IsHelpDeskInstalled => HelpDeskServiceMonitor?.IsInstalled ?? false;

    /// <summary>
    /// Gets a value indicating whether the ports are required.
    /// </summary>
    public bool IsPortRequired => IsHelpDeskInstalled;

    /// <summary>
    /// Gets the save priority of the page.
    /// </summary>
    public override int SavePriority => 1;

    /// <summary>
    /// Gets the DS client certificate details.
    /// </summary>
    public DsClientCertificateDetailsModel? DsClientCertificateDetails => MutableConfig?.DsClientCertificateDetails;

    /// <summary>
    /// Gets a value indicating whether the DS client certificate details should be displayed.
    /// </summary>
    public bool DsCertificateVisible => DsClientCertificateDetails != null;

    /// <summary>
    /// Gets the thumbprint of the DS client certificate.
    /// </summary>
    public string? DsCertificateThumbprint => DsClientCertificateDetails?.Thumbprint;

    /// <summary>
    /// Gets the last updated date of the DS client certificate.
    /// </summary>
    public string? DsCertificateLastUpdated => DsClientCertificateDetails?.LastUpdated.ToLocalTime().ToString();

    /// <summary>
    /// Gets the expiry date of the DS client certificate.
    /// </summary>
    public string? DsCertificateExpiryDate
    {
        get
        {
            if (DsClientCertificateDetails == null)
            {
                return null;
            }

            DateTime expiryDate = DsClientCertificateDetails.Expires;
            DateTime utcNow = DateTime.UtcNow;
            // Whole days, rounded down. An expiry 2.9 days away shows 2, and one that passed 0.5
            // days ago shows 0 days expired.
            return expiryDate >= utcNow
                ? string.Format(Resources.DsCertificate_Expires, expiryDate.ToLocalTime(), Math.Floor((expiryDate - utcNow).TotalDays))
                : string.Format(Resources.DsCertificate_Expired, expiryDate.ToLocalTime(), Math.Floor((utcNow - expiryDate).TotalDays));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the DS client certificate should be auto-updated.
    /// </summary>
    public bool DsCertificateAutoUpdate
    {
        get => DsClientCertificateDetails?.AutoUpdate ?? false;
        set
        {
            // Ignored while no DS certificate details exist.
            if (DsClientCertificateDetails != null)
            {
                MutableConfig.DsClientCertificateDetails.AutoUpdate = value;
                NotifyPropertyChanged(nameof(DsCertificateAutoUpdate));
            }
        }
    }

    #region Overrides

    /// <summary>
    /// Applies the changes.
    /// </summary>
    public override bool ApplyChanges()
    {
        // When the service is not installed, nothing is applied and the result is success.
        // Otherwise the steps run in order and the first false stops the rest. Database changes
        // and the base apply happen only after the ports and the certificate pass.
        return !HelpDeskServiceMonitor.IsInstalled ||
            (ApplyPortChange(nameof(HttpsPort), HttpsPort) && ApplyPortChange(nameof(CommPort), CommPort) &&
            ApplyCertificateChanges() && ApplyDbChanges() && base.ApplyChanges());
    }
    #endregion Overrides

    #region Events handling

    /// <summary>
    /// Called when [page load].
    /// </summary>
    protected override void OnPageLoad()
    {
        base.OnPageLoad();

        NotifyAllPropertiesChanged();

        UpdateCurrentCertificate();
        this.ValidateRegistryAgainstConfiguredDbValues();
    }

    /// <summary>
    /// Called when [property changed completed].
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    protected override void OnPropertyChangedCompleted(string propertyName)
    {
        if (propertyName == nameof(HttpsPort))
        {
            int? port = GetPort(propertyName, HttpsPort);

            if (port != null)
            {
                // The HTTPS port is written to both configs, so the web and tunnel settings stay
                // the same. The communication port goes only to the main config.
                MutableConfig.SetPortNumber((int)port);
                MutableTunnelConfig?.SetPortNumber((int)port);
            }
        }

        if (propertyName == nameof(CommPort))
        {
            int? port = GetPort(propertyName, CommPort);

            if (port != null)
            {
                MutableConfig.CommPort = (int)port;
            }
        }

        base.OnPropertyChangedCompleted(propertyName);
    }

    /// <summary>
    /// Called on HelpDeskService service state changed.
    /// </summary>
    /// <param name="statusEvent">The status event.</param>
    protected override async void OnServiceStateChangeCompleted(ServiceStatusEvent statusEvent)
    {
        if (statusEvent is { Status: ServiceControllerStatus.Running })
        {
            NotifyAllPropertiesChanged();
            await OnRunHealthChecks();
        }
    }

    /// <summary>
    /// Performs actions after the model has been relaoded.
    /// </summary>
    /// <param name="eventParameter">A parameter passed in the event subscription.</param>
    protected override void OnModelReloaded(bool eventParameter)
    {
        ConflictingPorts = LiveTunnelConfig != null && LiveTunnelConfig.HttpsPort != LiveConfig.HttpsPort;
        base.OnModelReloaded(eventParameter);
    }

    #endregion Events handling

    /// <summary>
    /// Shows the error message.
    /// </summary>
    /// <param name="message">The message.</param>
    private void ShowErrorMessage(string message)
    {
        MessageBox.Show(this._ownerWindow, message, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    /// <summary>
    /// Runs the port test.
    /// </summary>
    private async Task OnRunHealthChecks()
    {
        await Task.WhenAll(OnRunPortTest(), OnRunKeysTest(), OnRunCertificatesTest());
    }

    private async Task OnRunPortTest()
    {
        if (TestPortStatus.Running)
        {
            return;
        }

        TestPortStatus.Running = true;

        var tasks = new List<Task>();
        // Only checks that are not already running are started. The button state clears after the
        // started checks finish.
        if (!WebConsoleHealthCheck.Status.IsTestRunning)
        {
            tasks.Add(RunWebConsoleHealthCheck());
        }
        if (!TunnelServiceHealthCheck.Status.IsTestRunning)
        {
            tasks.Add(RunTunnelServiceHealthCheck());
        }
        if (!HelpDeskServiceHealthCheck.Status.IsTestRunning)
        {
            tasks.Add(RunHelpDeskServiceHealthCheck());
        }
        if(tasks.Count != 0)
        {
            await Task.WhenAll(tasks);
        }
        TestPortStatus.Running = false;
    }

       /// <summary>
       /// Called when [run keys test].
       /// </summary>
        private async Task OnRunKeysTest()
    {

        if (TestKeysStatus.Running)
        {
            return;
        }

        TestKeysStatus.Running = true;

        if (!KeysHealthCheck.Status.IsTestRunning)
        {
            await RunKeysHealthCheck();
        }
        TestKeysStatus.Running = false;

    }

    /// <summary>
    /// Runs the certificates test.
    /// </summary>
    private async Task OnRunCertificatesTest()
    {
        if (TestCertificatesStatus.Running)
        {
            return;
        }

        TestCertificatesStatus.Running = true;
        if (!CertificateHealthCheck.Status.IsTestRunning)
        {
            await RunCertificateHealthCheck();
        }
        TestCertificatesStatus.Running = false;
    }

     /// <summary>
     /// Runs the web console health check.
     /// </summary>
    private async  Task RunWebConsoleHealthCheck()
        {
            try
            {
                await WebConsoleHealthCheck.RunTest(new WebConsoleTest(LiveConfig));
            }
            catch (Exception ex)
            {
                WebConsoleHealthCheck.OnInitializationException(ex);
            }
        }
    /// <summary>
    /// Runs the tunnel service health check.
    /// </summary>
    private async Task RunTunnelServiceHealthCheck()
    {
        try
        {
            await TunnelServiceHealthCheck.RunTest(new TunnelServiceTest(LiveConfig, true));
        }
        catch (Exception ex)
        {
            TunnelServiceHealthCheck.OnInitializationException(ex);
        }
    }
    /// <summary>
    /// Runs the help desk service health check.
    /// </summary>
    private async Task RunHelpDeskServiceHealthCheck()
    {
        try
        {
            await HelpDeskServiceHealthCheck.RunTest(new DorriRoServiceTest(LiveConfig, true));
        }
        catch (Exception ex)
        {
            HelpDeskServiceHealthCheck.OnInitializationException(ex);
        }
    }
    /// <summary>
    /// Runs the keys health check.
    /// </summary>
    private async Task RunKeysHealthCheck()
    {
        try
        {
            await KeysHealthCheck.RunTest(new KeysTest(LiveConfig));
        }
        catch (Exception ex)
        {
            KeysHealthCheck.OnInitializationException(ex);
        }
    }
    /// <summary>
    /// Runs the certificate health check.
    /// </summary>
    private async Task RunCertificateHealthCheck()
    {
        try
        {
            await CertificateHealthCheck.RunTest(new CertificateTest(LiveConfig.FileServerConfig.Port, CertificateProvider));
        }
        catch (Exception ex)
        {
            CertificateHealthCheck.OnInitializationException(ex);
        }
    }

    /// <summary>
    /// Runs the DS client certificate health check.
    /// </summary>
    private async Task RunDsCertificateHealthCheck()
    {
        try
        {
            await DsCertificateHealthCheck.RunTest(new DsClientCertificateTest(DsClientCertificateProvider));
        }
        catch (Exception ex)
        {
            DsCertificateHealthCheck.OnInitializationException(ex);
        }
    }

    /// <summary>
    /// Called when [run database test].
    /// </summary>
    private async Task OnRunDbTest()
    {
        await OnVerifyDbSettings();
    }

       /// <summary>
       /// Called when [generate API credentials].
       /// </summary>
    private async Task OnGenerateApiCredentials()
    {
        if (!GenerateApiCredentialsEnabled)
        {
            return;
        }

        string systemDbConnectionString = GetConnectionString(SystemConnectionStringName);
        var encryptionKey = EncryptionManager.GetEncryptionKey(EncryptionKeyName.ApiClientSecrets);
        // "N" gives 32 hex digits with no hyphens.
        string clientId = Guid.NewGuid().ToString("N");
        // Only the encrypted secret is stored. The plain secret is shown once, after the database
        // insert succeeds.
        string clientSecret = CustomJwtFormat.GenerateBase64Secret();
        var newApiClientData = new ApiClientData
        {
            Name = _apiClientName,
            ClientId = clientId,
            ClientSecret = encryptionKey.Encrypt(clientSecret),
            RedirectUri = ApiClientRedirectUrl,
            AllowedGrantTypes = (int)_apiClientGrantTypes[_selectedApiClientIndex]
        };

        try
        {
            await DorriRoDataProvider.AddApiClient(systemDbConnectionString, newApiClientData);

            UserControls.ApiClientCredentialsWindow.DisplayApiClientCredentials(clientId, clientSecret);

            // Cleared only on success, so a failed insert keeps the input for another attempt.
            ApiClientName = string.Empty;
            ApiClientRedirectUrl = string.Empty;
        }
        catch (Exception ex)
        {
            Log.Error("Failed to add new API client: got exception", ex);
            ShowErrorMessage(string.Format(Resources.AddApiClient_Error, ex.Message));
        }
    }

    /// <summary>
    /// Called when [Refresh storage folder in MC].
    /// </summary>
    private async Task OnRefreshStorageFolderInMc()
    {
        if (!this.RefreshStorageFolderInMcButtonEnabled)
        {
            return;
        }

        if (!MobiControlVersionIsGoodForAttachments)
        {
            MessageBox.Show(Resources.Error_LowMobiControlVersion, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The button stays disabled while the update runs. Every early return turns it back on.
        this.RefreshStorageFolderInMcButtonEnabled = false;

        try
        {
            string storageFolder = this.StorageFolder;

            string userName = null;

            string password = null;

            // With credentials enabled, both the user name and the password must be non-empty.
            // Otherwise both are sent as null.
            if (this.StorageFolderCredentialsEnabled)
            {
                userName = this.StorageFolderUserName;

                if (string.IsNullOrEmpty(userName))
                {
                    MessageBox.Show(Resources.Error_UserNameEmpty, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);

                    this.RefreshStorageFolderInMcButtonEnabled = true;

                    return;
                }

                password = this.StorageFolderPassword;

                if (string.IsNullOrEmpty(password))
                {
                    MessageBox.Show(Resources.Error_PasswordEmpty, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);

                    this.RefreshStorageFolderInMcButtonEnabled = true;

                    return;
                }
            }

            await this.DsClientCertificateProvider.UpdateFileTransferParameters(storageFolder, userName, password);

            MessageBox.Show(Resources.Success_UpdateStorageFolderInMc, Resources.Success, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            Log.Error("Failed to refresh storage folder configuration in MobiControl", ex);

            MessageBox.Show(Resources.Error_Failed_UpdateStorageFolderInMc, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        this.RefreshStorageFolderInMcButtonEnabled = true;
    }

    /// <summary>
    /// Applies the change.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    /// <param name="propertyValue">The property value.</param>
    private bool ApplyPortChange(string propertyName, string propertyValue)
    {
        int? port = GetPort(propertyName, propertyValue);

        if (port == null)
        {
            Log.WarnFormat("Invalid port number for {0}: {1}", propertyName, propertyValue);

            return false;
        }

        return true;
    }

    /// <summary>
    /// Gets the port.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    /// <param name="propertyValue">The property value.</param>
    /// <returns></returns>
    private int? GetPort(string propertyName, string propertyValue)
    {
        // Returns null when attribute validation fails, for example a port outside 1 to 65535, or
        // when the text is not an integer.
        if (!IsPropertyValid(propertyName))
        {
            return null;
        }

        return !string.IsNullOrEmpty(propertyValue) && int.TryParse(propertyValue, out int value)
            ? value
            : null;
    }

    /// <summary>
    /// Called when [regenerate keys].
    /// </summary>
    private async Task OnRegenerateKeys()
    {
        var stringBuilder = new StringBuilder();

        string message = ForceKeyRegeneration
            ? string.Format(CultureInfo.CurrentCulture, Resources.Keys_Regenerate_Force_Warning)
            : string.Format(CultureInfo.CurrentCulture, Resources.Keys_Regenerate_Warning);

        stringBuilder.AppendLine(message);

        // Any other host returned by the provider makes this a multi-host setup, which adds the
        // extra warning.
        bool isMultiHost = this.AvailableHosts.Any();

        if (isMultiHost)
        {
            stringBuilder.AppendLine(string.Empty);

            stringBuilder.AppendLine(string.Format(CultureInfo.CurrentCulture, Resources.Keys_Regenerate_Multihost_Warning));
        }

        if (MessageBox.Show(stringBuilder.ToString(),
                string.Format(CultureInfo.CurrentCulture, Resources.Keys_Regenerate_Button), MessageBoxButton.OKCancel,
                MessageBoxImage.Warning) == MessageBoxResult.OK)
        {
            await RegenerateKeysAsync(isMultiHost);
        }
    }

    private async Task RegenerateKeysAsync(bool isMultiHost)
    {
        Log.InfoFormat(CultureInfo.InvariantCulture, "Encryption keys regeneration started by user: {0}", Environment.UserName);

        RegenerateKeyInProgress = true;
        NotifyPropertyChanged(nameof(EnableRegenerateKeyAction));

        var configurationManager = new Dratavo.DorriRo.Framework.Core.Configuration.ConfigurationManager();
        string systemDbConnectionString = configurationManager.GetConnectionString(SystemConnectionStringName);

        string resultMessage;
        MessageBoxImage messageBoxImage;
        bool keysRegenerated;
        try
        {
            var helper = new Helpers.EncryptionKeysRefreshHelper(systemDbConnectionString, EncryptionManager);
            (keysRegenerated, string? errorMessage) = await helper.RegenerateEncryptionKeys(ForceKeyRegeneration);

            if (keysRegenerated)
            {
                if (string.IsNullOrEmpty(errorMessage))
                {
                    resultMessage = string.Format(CultureInfo.CurrentCulture, Resources.Keys_Regeneration_Success);
                    messageBoxImage = MessageBoxImage.Information;
                }
                else
                {
                    resultMessage = errorMessage;
                    messageBoxImage = MessageBoxImage.Warning;
                }
            }
            else
            {
                resultMessage = string.Format(CultureInfo.CurrentCulture, Resources.Keys_Regeneration_FailedToUpdateKeys) + Environment.NewLine + errorMessage;
                messageBoxImage = MessageBoxImage.Error;
            }
        }
        catch (Exception ex)
        {
            Log.Error("Failed to regenerate encryption keys: got exception", ex);

            resultMessage = string.Format(CultureInfo.CurrentCulture, Resources.Keys_Regeneration_FailedToUpdateKeys);
            messageBoxImage = MessageBoxImage.Error;
            keysRegenerated = false;
        }

        // The restart notice is added only on success, which also covers success with a warning.
        if (keysRegenerated)
        {
            resultMessage += Environment.NewLine + Resources.Keys_Regenerate_ServiceWillBeRestarted;
        }

        MessageBox.Show(resultMessage, string.Format(CultureInfo.CurrentCulture, Resources.Keys_Regenerate_Button),
            MessageBoxButton.OK, messageBoxImage);

        if (keysRegenerated)
        {
            // Restarts the service before keys are reloaded locally, then reloads them from the
            // system database so this tool uses the new keys.
            RestartHdService();

            if (isMultiHost)
            {
                MessageBox.Show(Resources.Keys_Regenerate_Multihost_Warning, string.Format(CultureInfo.CurrentCulture, Resources.Keys_Regenerate_Button),
                    MessageBoxButton.OK, messageBoxImage);
            }

            EncryptionManager.ReloadKeysFromDb(systemDbConnectionString);
        }

        RegenerateKeyInProgress = false;
        NotifyPropertyChanged(nameof(EnableRegenerateKeyAction));
    }

    /// <summary>
    /// Checks is help desk service running.
    /// </summary>
    /// <returns></returns>
    private bool IsHelpDeskServiceRunning()
    {
        return HelpDeskServiceMonitor.Status == ServiceControllerStatus.Running;
    }

    /// <summary>
    /// Checks is help desk console running.
    /// </summary>
    /// <returns></returns>
    private static bool IsHelpDeskConsoleRunning()
    {
        return Process.GetProcessesByName("Dratavo.DorriRo.Hosting.Console").Length > 0;
    }

    /// <summary>
    /// Restarts the Help Desk service.
    /// </summary>
    private void RestartHdService()
    {
        // A console host without the Windows service cannot be restarted here, so the user is told
        // instead.
        if (IsHelpDeskConsoleRunning() && !IsHelpDeskServiceRunning())
        {
            // KeysService seems to work only under the installed HD windows service. For DEV environment inform about possible issue with restart
            MessageBox.Show(Resources.Keys_DevEnv_ServiceRestart);
        }
        else
        {
            try
            {
                HelpDeskServiceMonitor.RestartService(this);
            }
            catch (Exception ex)
            {
                if (Application.Current?.MainWindow != null)
                {
                    MessageBox.Show(Application.Current.MainWindow, @ex.GetBaseException().Message, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }

    /// <summary>
    /// Applies the certificate changes.
    /// </summary>
    private bool ApplyCertificateChanges()
    {
        int currentPort = LiveConfig.HttpsPort;
        int? newPort = GetPort(nameof(HttpsPort), HttpsPort);

        // Handle port change before checking certificates.
        if (newPort != null && newPort != currentPort)
        {
            using (var certBindingManager = new X509CertificateBindingManager())
            {
                if (certBindingManager.GetBinding((int)newPort) == null)
                {
                    X509Certificate2? certAtCurrentPort = certBindingManager.GetBinding(currentPort);

                    if (certAtCurrentPort != null)
                    {
                        Log.Debug($"Port changed from {currentPort} to {newPort.Value}; certificate will be bind to {newPort.Value}");

                        certBindingManager.SetBinding((int)newPort, certAtCurrentPort);
                    }
                }
            }
        }

        // Reloads from the provider after any rebinding, so the checks below see the certificate
        // for the port now in effect.
        UpdateCurrentCertificate();

        if (Certificate == null)
        {
            ShowErrorMessage(string.Format(CultureInfo.CurrentCulture, Resources.Prompt_Ports_No_Certificate_Bound, MutableConfig.HttpsPort));
            return false;
        }

        IReadOnlyCollection<Exception> errors = CertificateProvider.ValidateCertificate(Certificate);
        // Errors of type WarningException are ignored. Only a real error blocks apply. For
        // example, two warnings and zero errors give a sum of 0 and the apply continues.
        if (errors.Sum(e => e is WarningException ? 0 : 1) > 0)
        {
            string certificateErrors = CertificateProvider.GetFormattedCertificateErrors(errors);

            ShowErrorMessage(string.Format(CultureInfo.CurrentCulture, Resources.Error_Bound_Certifcate_Issues, MutableConfig.HttpsPort, certificateErrors));
            return false;
        }

        // Binds only a certificate that was imported, picked or generated during this session. A
        // failed bind reloads the current state and stops the apply.
        if (_hasImportedCertificate)
        {
            if (!BindCertificate())
            {
                UpdateCurrentCertificate();
                return false;
            }

            _hasImportedCertificate = false;
            // Clears the provider's pending change after a successful bind, so the next apply does
            // not bind again.
            CertificateProvider.RevokeChange();
            UpdateCurrentCertificate();
        }

        UpdateCurrentCertificate();
        return true;
    }

    /// <summary>
    /// Updates the current certificate name.
    /// </summary>
    private void UpdateCurrentCertificateName()
    {
        var invalid = false;

        if (Certificate != null)
        {
            IReadOnlyCollection<Exception> errors = CertificateProvider.ValidateCertificate(Certificate);
            // Same rule as on apply: warnings alone still count as valid.
            invalid = errors.Sum(e => e is WarningException ? 0 : 1) > 0;
        }

        if (invalid)
        {
            CertificateName = Resources.Error_Certificate_Not_Valid;
            CertificateNameStyle = GetResource(TextBoxErrorStyle) as Style;
        }
        else
        {
            CertificateName = Certificate == null
                                  ? Resources.Certificate_Not_Found
                                  : Certificate.GetNameInfo(X509NameType.SimpleName, false);

            CertificateNameStyle = GetResource(Certificate == null ? TextBoxErrorStyle : TextBoxStyle) as Style;
        }
    }

    /// <summary>
    /// Loads the current certificate.
    /// </summary>
    private void LoadCurrentCertificate()
    {
        // Writes the fields directly instead of the property setters. This avoids change
        // notifications and name validation during construction. The full refresh runs on page
        // load through UpdateCurrentCertificate.
        _certificate = CertificateProvider.Certificate;
        _changeCertificateButtonsEnabled = CertificateProvider.IsAbleToChangeCertificate();
        _warningVisibility = CertificateProvider.IsConflictCertificate() ? Visibility.Visible : Visibility.Collapsed;
        // Reads the property, which returns the field that was just assigned.
        _viewCertificateDetailsVisibility = Certificate == null ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Updates the current certificate.
    /// </summary>
    private void UpdateCurrentCertificate()
    {
        Certificate = CertificateProvider.Certificate;
        ChangeCertificateButtonsEnabled = CertificateProvider.IsAbleToChangeCertificate();
        var conflictCertificate = CertificateProvider.IsConflictCertificate();
        ConflictingCertificateWarningVisibility = conflictCertificate ? Visibility.Visible : Visibility.Collapsed;
        ViewCertificateDetailsVisibility = Certificate == null ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Imports the certificate.
    /// </summary>
    private void ImportCertificate()
    {
        try
        {
            if (CertificateProvider.GetCertificateFile())
            {
                _hasImportedCertificate = true;
                UpdateCurrentCertificate();
            }
        }
        catch (CryptographicException ex)
        {
            ShowErrorMessage(ex.Message);
        }
    }

    /// <summary>
    /// Selects the certificate from store.
    /// </summary>
    private void SelectCertificateFromStore()
    {
        try
        {
            if (CertificateProvider.GetCertificateFromCertificateStore())
            {
                _hasImportedCertificate = true;
                UpdateCurrentCertificate();
            }
        }
        catch (CryptographicException ex)
        {
            ShowErrorMessage(ex.Message);
        }
    }

    /// <summary>
    /// Generates a certificate based on the mobicontrold database's root certificate, and the current host fqdn.
    /// </summary>
    private void GenerateCertificate()
    {
        try
        {
            string systemConnectionString = MutableConfig.ConnectionStringsConfig.ConnectionStrings[SystemConnectionStringName].ConnectionString;
            // Generation needs the root certificate from the MobiControl database. Without it,
            // nothing is generated.
            X509Certificate2? mobiControlRootCertificate = HelpdeskCertificateProvider.GetMobiControlRootCertificate(MobiControlCertificateDataProvider.GetMobiControlRootCertificateData(MutableConfig.ConnectionStringsConfig.ConnectionStrings[McConnectionStringName].ConnectionString));
            if (mobiControlRootCertificate == null)
            {
                ShowErrorMessage("Failed to get root certificate");
                return;
            }

            var hostId = MutableConfig.MicroServices.HostId;
            (string hostName, string publicFqdn) = DorriRoDataProvider.GetHostNameAndPublicFqdn(systemConnectionString, hostId);
            // A HashSet, so a host name equal to the public FQDN is added only once.
            var fqdn = new HashSet<string> { hostName, publicFqdn };
            if (CertificateProvider.GenerateNewCertificate(fqdn, mobiControlRootCertificate))
            {
                _hasImportedCertificate = true;

                UpdateCurrentCertificate();
            }
        }
        catch (CryptographicException ex)
        {
            ShowErrorMessage(ex.Message);
        }
    }

    /// <summary>
    /// Changes the certificate.
    /// </summary>
    private void ChangeCertificate()
    {
        // Stops when the provider reports that no certificate is bound.
        if (!CertificateProvider.CheckIfCertificateBound())
        {
            return;
        }

        switch (ChangeCertificateWindow.GetChangeCertificateMode())
        {
            case ChangeCertificateMode.ImportFromFile:
                ImportCertificate();
                break;
            case ChangeCertificateMode.SelectFromLocalStore:
                SelectCertificateFromStore();
                break;
            case ChangeCertificateMode.GenerateNew:
                GenerateCertificate();
                break;
        }
    }

    /// <summary>
    /// Views the certificate details.
    /// </summary>
    private void ViewCertificateDetails()
    {
        if (Certificate != null)
        {
            X509Certificate2UI.DisplayCertificate(Certificate, Process.GetCurrentProcess().MainWindowHandle);
        }
    }

    /// <summary>
    /// Gets the connection string.
    /// </summary>
    /// <param name="connectionStringName">Name of the connection string.</param>
    private string GetConnectionString(string connectionStringName)
    {
        try
        {
            // A missing name makes the indexer return null, and that surfaces here as an
            // InvalidOperationException with a readable message.
            return LiveConfig.ConnectionStringsConfig.ConnectionStrings[connectionStringName].ConnectionString;
        }
        catch (Exception ex)
        {
            Log.Error($"EncryptAndWriteRcCertificate(): failed to read {connectionStringName} connection string: {ex}");

            throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.RefreshRcCertificate_Error_FailedToReadConnString, connectionStringName, ex.Message));
        }
    }

    /// <summary>
    /// Refreshes HelpDesk certificates in RC a Library
    /// </summary>
    private async Task OnRefreshRcCertificate()
    {
        // Re-entry guard: the Working state counts as a running test for StatusInfo.
        if (this.RefreshRcCertificateStatus.IsTestRunning)
        {
            return;
        }

        this.IsRefreshRcCertificateButtonEnabled = false;
        this.RefreshRcCertificateStatus = new StatusInfo { StatusState = StatusState.Working, };
        try
        {
            var systemDbConnectionString = GetConnectionString(SystemConnectionStringName);
            var rcDbConnectionString = GetConnectionString(RcConnectionStringName);
            var mcDbConnectionString = GetConnectionString(McConnectionStringName);
            var encryptionKey = EncryptionManager.GetEncryptionKey(EncryptionKeyName.RcCertificate);

            var service = new RcCertificateService(systemDbConnectionString, rcDbConnectionString, mcDbConnectionString, encryptionKey);
            // Any failure, including a missing connection string, is shown as a Failed status on
            // the button and is not rethrown.
            await service.UpdateRcCertificates();
            this.RefreshRcCertificateStatus = new StatusInfo { StatusState = StatusState.Success, };
        }
        catch (Exception ex)
        {
            Log.Error("Failed to refresh RC certificates", ex);
            this.RefreshRcCertificateStatus = new StatusInfo
            {
                StatusState = StatusState.Failed,
                Exception = new InvalidOperationException(ex.Message ?? ""),
            };
        }
        this.IsRefreshRcCertificateButtonEnabled = true;
    }

    /// <summary>
    /// Generates a new DS client certificate and signs it with CA certificate from MobiControl installation.
    /// </summary>
    private async Task OnGenerateDsCertificate()
    {
        if (this.GenerateDsCertificateStatus.IsTestRunning)
        {
            return;
        }

        Log.Debug("Starting manual DS certificate update");
        this.IsRefreshDsCertificateButtonEnabled = false;
        this.GenerateDsCertificateStatus = new StatusInfo { StatusState = StatusState.Working, };
        this.NotifyPropertyChanged(nameof(this.GenerateDsCertificateStatus));
        try
        {
            var systemDbConnectionString = new Dratavo.DorriRo.Framework.Core.Configuration.ConfigurationManager().GetConnectionString(SystemConnectionStringName);
            _ = new McConnectionsDataProvider(systemDbConnectionString);
            _ = ReadOnlyHostProvider.CurrentHost!.Url;

            DsClientCertificateDetailsData? details = null;

            try
            {
                // When no details exist yet, auto-update defaults to true.
                details = await this.DsClientCertificateProvider.UpdateCertificate(
                    this.DsClientCertificateDetails?.AutoUpdate ?? true);
            }
            catch (DsClientCertificateException ex)
            {
                Log.Error("Failed to get MobiControl DS client certificate", ex);
                // Known errors are turned into specific messages. Everything else uses a general
                // message. The outer catch shows the message as a Failed status.
                string message = ex.Error switch
                {
                    DsClientCertificateException.DsClientCertificateError.MissingMobiControlConnectionStringsTable => Resources.RefreshRcCertificate_Error_McConnectionsNotFound,
                    DsClientCertificateException.DsClientCertificateError.LowMobiControlVersion => Resources.Error_LowMobiControlVersion,
                    _ => Resources.DsCertificate_GenerateError_FailedToGetCertificate,
                };

                throw new InvalidOperationException(message);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get MobiControl DS client certificate", ex);
                throw new InvalidOperationException(Resources.DsCertificate_GenerateError_FailedToGetCertificate);
            }

            this.GenerateDsCertificateStatus = new StatusInfo { StatusState = StatusState.Success, };

            // Both configs get new details objects, so the live config matches the new certificate
            // without a reload.
            if (this.MutableConfig.DsClientCertificateDetails == null)
            {
                this.MutableConfig.DsClientCertificateDetails = new DsClientCertificateDetailsModel();
                this.LiveConfig.DsClientCertificateDetails = new DsClientCertificateDetailsModel();
            }

            this.DsClientCertificateDetails.Thumbprint = details.Thumbprint;
            this.DsClientCertificateDetails.Expires = details.Expires;
            this.DsClientCertificateDetails.LastUpdated = details.Updated;
            this.DsClientCertificateDetails.AutoUpdate = details.AutoUpdate;
            this.LiveConfig.DsClientCertificateDetails.Thumbprint = this.DsClientCertificateDetails.Thumbprint;
            this.LiveConfig.DsClientCertificateDetails.Expires = this.DsClientCertificateDetails.Expires;
            this.LiveConfig.DsClientCertificateDetails.LastUpdated = this.DsClientCertificateDetails.LastUpdated;
            this.LiveConfig.DsClientCertificateDetails.AutoUpdate = this.DsClientCertificateDetails.AutoUpdate;

            this.NotifyPropertyChanged(nameof(this.DsCertificateVisible));
            this.NotifyPropertyChanged(nameof(this.DsCertificateThumbprint));
            this.NotifyPropertyChanged(nameof(this.DsCertificateExpiryDate));
            this.NotifyPropertyChanged(nameof(this.DsCertificateLastUpdated));
            this.NotifyPropertyChanged(nameof(this.DsCertificateAutoUpdate));
            Log.Info("DS client certificate successfully updated (manual update)");
        }
        catch (Exception ex)
        {
            Log.Error("Failed to refresh DS certificates", ex);
            this.GenerateDsCertificateStatus = new StatusInfo
            {
                StatusState = StatusState.Failed,
                Exception = new InvalidOperationException(ex.Message ?? ""),
            };
        }

        this.IsRefreshDsCertificateButtonEnabled = true;
    }

    /// <summary>
    /// Runs the DS certificate test.
    /// </summary>
    private async Task OnRunDsCertificateTest()
    {
        if (TestDsCertificateStatus.Running)
        {
            return;
        }

        TestDsCertificateStatus.Running = true;
        if (!DsCertificateHealthCheck.Status.IsTestRunning)
        {
            await RunDsCertificateHealthCheck();
        }
        TestDsCertificateStatus.Running = false;
    }

    /// <summary>
    /// Binds certificate and restarts services.
    /// </summary>
    private bool BindCertificate()
    {
        try
        {
            return CertificateProvider.BindCertificate();
        }
        catch (Exception ex)
        {
            ShowErrorMessage(ex.Message);

            return false;
        }
    }

    /// <summary>
    /// Apply the changes to the Database Settings
    /// </summary>
    /// <returns></returns>
    private bool ApplyDbChanges()
    {
        var result = true;
        Log.TraceBegin();
        if (MutableConfig.IsDatabaseSettingsDirty)
        {
            try
            {
                // Runs the async apply on a dedicated long-running thread and blocks on it,
                // because ApplyChanges is synchronous. The async chain shows message boxes, so the
                // caller's thread is held until the user answers them.
                Task<bool> task = Task.Factory.StartNew(_ => this.ApplyDbChangesAsync().GetAwaiter().GetResult(),
                    null, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                result = task.GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Log.Error("Failed to apply Database Settings changes", e);
                throw;
            }
        }
        Log.TraceEnd();
        return result;
    }

    /// <summary>
    /// Checks whether the configured connection strings match the live database settings
    /// and reports a warning when they don't.
    /// </summary>
    private void ValidateRegistryAgainstConfiguredDbValues()
    {
        bool areEquivalent = true;
        for (int index = 0; index < this.MutableConfig.ConnectionStringsConfig.ConnectionStrings.Count; index++)
        {
            ConnectionStringSettings connectionStringSettings = MutableConfig.ConnectionStringsConfig.ConnectionStrings[index];
            if (HelpDeskConfigModel.ConnectionStringNameToDatabaseMap.ContainsKey(connectionStringSettings.Name))
            {
                var connectionStringBuilder = new DefaultConnectionStringBuilder(HelpDeskConfigModel.ConnectionStringNameToDatabaseMap[connectionStringSettings.Name]);
                // One mismatch is enough to report a warning. Names missing from the map are
                // skipped.
                areEquivalent &= connectionStringBuilder.AreEquivalent(connectionStringSettings.ConnectionString, LiveConfig.DatabaseSettings);
            }
        }

        if (!areEquivalent)
        {
            this.SetDbVerificationState(new HealthCheckResult
            {
                Status = HealthStatus.Warning,
                Message = Resources.DatabaseRegistryAndConfigArentEquivalent,
                Type = "connection"
            });
        }
    }

    /// <summary>
    /// Marks the database settings as requiring verification.
    /// </summary>
    private void ResetDbVerificationStatus()
    {
        this.IsDbVerificationRequired = true;
    }

    /// <summary>
    /// Verifies the database settings when no test is running.
    /// </summary>
    private async Task OnVerifyDbSettings()
    {
        if (TestDbStatus.Running)
        {
            return;
        }

        TestDbStatus.Running = true;
        await this.DoVerifyDbSettings();
    }

    /// <summary>
    /// Verifies the database settings if the service is started.
    /// </summary>
    private async Task DoVerifyDbSettings()
    {
        this.ClearDbVerificationState();
        try
        {
            if (await this.IsServiceStarted())
            {
                await this.DoVerifyDbSettingsAsync();
            }
            else
            {
                this.SetServiceUnavailableState();
            }
        }
        catch (Exception ex)
        {
            this.DbVerificationResult = new HealthCheckResult { Status = HealthStatus.Fail, Message = ex.Message };
            this.SetDbVerificationState(this.DbVerificationResult);
        }

        // Cleared through the UI context so the bound test status changes on the UI thread. The
        // call is asynchronous, so Running may still be true for a moment after this method
        // returns.
        this._syncContext.Post(_ => TestDbStatus.Running = false, null);
    }

    /// <summary>
    /// Checks whether the DorriRo service is started.
    /// </summary>
    /// <returns>True if the service test passed or passed with warnings</returns>
    private async Task<bool> IsServiceStarted()
    {
        var validStates = new List<StatusState> { StatusState.Success, StatusState.Warning };
        var healthCheck = new HealthCheck();
        // A new health check is used, so the page's own service check display is not changed.
        await healthCheck.RunTest(new DorriRoServiceTest(LiveConfig, true));
        // A warning still counts as started.
        return validStates.Contains(healthCheck.Status.StatusState);
    }

    /// <summary>
    /// Sets the verification state reporting that the service is not started.
    /// </summary>
    private void SetServiceUnavailableState()
    {
        this.DbVerificationResult = new HealthCheckResult
        {
            Status = HealthStatus.Warning,
            Message = Resources.DatabaseServiceIsNotStarted,
            Type = "connection"
        };
        this.SetDbVerificationState(this.DbVerificationResult);
    }

    /// <summary>
    /// Clears the database verification state.
    /// </summary>
    private void ClearDbVerificationState()
    {
        this.DbVerificationResult = null;
        this.IsDbVerificationRequired = true;
        // Posted for the same reason. If SetDbVerificationState posts later, its value will win,
        // because posts are processed in order.
        this._syncContext.Post(_ => this.IsDbVerificationSuccessful = false, null);
    }

    /// <summary>
    /// Runs the database settings verification and sets its state.
    /// </summary>
    private async Task DoVerifyDbSettingsAsync()
    {
        var verification = new DatabaseSettingsVerification(MutableConfig, EncryptionManager);
        this.SetDbVerificationState(await verification.VerifyDatabaseSettings(MutableConfig.DatabaseSettings));
    }

    /// <summary>
    /// Sets the database verification state
    /// </summary>
    /// <param name="result">Health check result ready for verification</param>
    private void SetDbVerificationState(HealthCheckResult result)
    {
        this.DbVerificationResult = result;
        // Keeps only the check types that verification reports on. A "connection" node that has
        // child results is dropped, so its children are counted and the parent is not counted
        // twice.
        var checks = result.Flatten().Where(r => DatabaseSettingsVerification.HealthCheckTypes.Contains(r.Type))
            .Where(r => r.Type != "connection" || r.Results == null || !r.Results.Any())
            .ToArray();
        var databaseChecks = checks.Where(e => e.Type == "database").ToArray();
        var encryptionKeyChecks = checks.Where(e => e.Type == "enckey").ToArray();
        // Anything that is neither "database" nor "enckey" goes to the services group. This
        // includes a top-level "connection" warning such as the registry mismatch or the
        // service-not-started result.
        var otherChecks = checks.Except(databaseChecks).Except(encryptionKeyChecks).ToArray();

        // Posts to the UI context captured at construction. These status objects are bound to the
        // view, and this method can run on the apply worker thread.
        this._syncContext.Post(
            _ =>
            {
                this.DatabaseStatusInfo.Status = MakeStatusInfo(string.Empty, databaseChecks);
                this.EncryptionKeysStatusInfo.Status = MakeStatusInfo(string.Empty, encryptionKeyChecks);
                this.ServicesStatusInfo.Status = MakeStatusInfo(string.Empty, otherChecks);
                var isSuccess = this.DatabaseStatusInfo.Status.StatusState == StatusState.Success &&
                                this.EncryptionKeysStatusInfo.Status.StatusState == StatusState.Success &&
                                this.ServicesStatusInfo.Status.StatusState == StatusState.Success;

                // Overwrites the status of the stored result with the combined outcome of the
                // three groups. ValidateDbVerificationResults later reads only Pass or Fail from
                // here, so a result that began as Warning becomes Fail unless all three groups
                // succeed.
                this.DbVerificationResult!.Status = isSuccess ? HealthStatus.Pass : HealthStatus.Fail;

                this.IsDbVerificationSuccessful = isSuccess;
                this.IsDbVerificationRequired = false;
            },
            null);
    }

    /// <summary>
    /// Generates random username (16 length, any symbols) and password (32 length, non-combining diacritics symbols)
    /// and persists these credentials in the DorriRo database. The credentials are used for Remote Support RDP sessions
    /// on Linux Endpoints using Wayland.
    /// </summary>
    private void OnGenerateRdpCredentials()
    {
        string username, password;
        try
        {
            username = PasswordGenerator.Generate(16, PasswordGenerator.Symbols.Any);
            password = PasswordGenerator.Generate(32, PasswordGenerator.Symbols.AnyExceptDiacritics);
            // Both must be non-empty before anything is encrypted or saved.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                Log.Error("Password generator returned null string(s)");
                throw new InvalidOperationException("Password generator returned null string(s)");
            }

            IEncryptionKey key = EncryptionManager.GetEncryptionKey(EncryptionKeyName.RcCertificate);
            // Only the password is encrypted, with the RC certificate key. The user name is stored
            // as plain text.
            password = key.Encrypt(password);
        }
        catch (Exception ex)
        {
            Log.Error("Failed to generate RDP credentials", ex);
            MessageBox.Show(Resources.GenerateRdpCredentials_Failed_ToGenerate, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        try
        {
            string systemDbConnectionString = GetConnectionString(SystemConnectionStringName);
            // The user name is written before the password. If the second write fails, the stored
            // user name no longer matches the stored password.
            DorriRoDataProvider.SetStringParameter(systemDbConnectionString, "LinuxWaylandRDP.UserName", username, false);
            DorriRoDataProvider.SetStringParameter(systemDbConnectionString, "LinuxWaylandRDP.Password", password, false);
        }
        catch (Exception ex)
        {
            Log.Error("Failed to save generated RDP credentials to DorriRo DB", ex);
            MessageBox.Show(Resources.GenerateRdpCredentials_Failed_ToSaveToDb, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        MessageBox.Show(Resources.GenerateRdpCredentials_Success, Resources.Info, MessageBoxButton.OK, MessageBoxImage.Information);
        Log.Info($"Successfully generated and stored random credentials in the DRATAVO DorriRo Database.");
    }

    /// <summary>
    /// Makes StatusInfo from input parameters
    /// </summary>
    /// <param name="message">Message to set no matter what checks pass or failed</param>
    /// <param name="checks">Health checks to populate Exception property of resulting StatusInfo</param>
    /// <returns>StatusInfo created out of Health checks with messages as parameter if provided</returns>
    private static StatusInfo MakeStatusInfo(string message, params HealthCheckResult[] checks)
    {
        var result = new StatusInfo { StatusState = StatusState.None, Exception = null };
        if (checks == null || !checks.Any())
        {
            return result;
        }
        var exceptions = new List<Exception>();
        foreach (var checkGroup in checks.ToArray()
                     .Where(c => c.Status != HealthStatus.Pass)
                     .GroupBy(c => c.Message))
        {

            // Failed checks that share a message are grouped into one AggregateException. The
            // inner exceptions are named after each check, so a single repeated message lists the
            // items it affected. A lone check keeps its own message.
            if (checkGroup.Count() > 1)
            {
                var innerExceptions = new List<Exception>();
                foreach (var check in checkGroup)
                {
                    if (TryBuildException(check, true, out var checkException))
                    {
                        innerExceptions.Add(checkException);
                    }
                }

                var aggregateEx = new AggregateException(checkGroup.Key, innerExceptions);
                exceptions.Add(aggregateEx);
            }
            else
            {
                if (TryBuildException(checkGroup.FirstOrDefault(), false, out var exception))
                {
                    exceptions.Add(exception);
                }
            }
        }
        if (exceptions.Any())
        {
            result.Exception = new AggregateException(message, exceptions);
        }

        // The state is taken from all checks, including those that passed. Exceptions are built
        // only from checks that did not pass.
        var healthStatus = HealthCheckResult.GetAggregatedStatus(checks);
        result.StatusState = ToStatusState(healthStatus);

        return result;
    }

    /// <summary>
    /// Gets the StatusState from the HealthStatus.
    /// </summary>
    /// <param name="healthStatus">The health status.</param>
    /// <returns>The StatusState.</returns>
    private static StatusState ToStatusState(HealthStatus healthStatus)
    {
        switch (healthStatus)
        {
            case HealthStatus.Pass:
                return StatusState.Success;

            case HealthStatus.Warning:
                return StatusState.Warning;

            case HealthStatus.Fail:
                return StatusState.Failed;
        }

        // Reached for any HealthStatus outside Pass, Warning and Fail.
        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
            "Health Check Status state was not expected: {0}", healthStatus.ToString()));
    }

    /// <summary>
    /// Tries to the build <see cref="Exception"/>.
    /// </summary>
    /// <param name="check">The check.</param>
    /// <param name="useName">if set to <c>true</c> [use name for exception message, otherwise uses the message from the check].</param>
    /// <param name="ex">Returns the created exception out object.</param>
    /// <returns>True if the status in the check is not <see cref="HealthStatus.Pass"/>.</returns>
    private static bool TryBuildException(HealthCheckResult? check, bool useName, out Exception? ex)
    {
        var isValid = true;
        // A null check, or one that passed, produces no exception and returns false.
        if (check == null || check.Status == HealthStatus.Pass)
        {
            isValid = false;
            ex = null;
        }
        else
        {
            var message = useName ? check.Name! : check.Message!;
            ex = check.Status == HealthStatus.Warning
                ? new WarningException(message)
                : new InvalidOperationException(message);
        }

        return isValid;
    }

    /// <summary>
    /// Applies the database changes.
    /// </summary>
    /// <returns>True if changes have been applied</returns>
    private async Task<bool> ApplyDbChangesAsync()
    {
        // Check if verification has not been completed successfully
        await this.VerifyDbSettingsIfNeeded();

        // Throws when no result exists, when verification failed, or when the user cancels the
        // confirmation. ApplyDbChanges rethrows the exception, so connection strings are left
        // unchanged.
        this.ValidateDbVerificationResults();

        // Runs only after the user has confirmed. It rewrites every mapped connection string from
        // the same DatabaseSettings.
        this.ApplyDbChangesInternal();

        return true;
    }

    /// <summary>
    /// Verifies DbSettings if necessary before applying changes.
    /// </summary>
    private async Task VerifyDbSettingsIfNeeded()
    {
        // Every database property setter sets this flag, so an edit made after a successful test
        // forces a new verification before apply.
        if (this.IsDbVerificationRequired)
        {
            await this.DoVerifyDbSettings();
        }
    }

    /// <summary>
    /// Validates the results from DbSettings verification
    /// </summary>
    private void ValidateDbVerificationResults()
    {
        string confirmation = Resources.DatabaseApplySettingsConfirmation;
        if (this.DbVerificationResult == null)
        {
            throw new InvalidOperationException(Resources.DatabaseVerificationResultUnavailable);
        }

        if (this.DbVerificationResult.Status == HealthStatus.Warning)
        {
            confirmation = Resources.DatabaseApplySettingsConfirmationWithWarnings;
        }

        if (this.DbVerificationResult.Status == HealthStatus.Fail)
        {
            MessageBox.Show(Resources.DatabaseUnableToApplySettings, Resources.DatabaseUnableToApplySettingsTitle, MessageBoxButton.OK);
            throw new InvalidOperationException(Resources.DatabaseUnableToApplySettings);
        }

        if (MessageBox.Show(confirmation, Resources.DatabaseApplySettingsConfirmationTitle, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
        {
            throw new InvalidOperationException(Resources.DatabaseApplySettingsUserCancelled);
        }
    }

    /// <summary>
    /// Applies and persists the changes from Database Settings
    /// </summary>
    private void ApplyDbChangesInternal()
    {
        this.ApplyDbChangesInternal(HelpDeskConfigModel.ConnectionStringNameToDatabaseMap, this.MutableConfig.DatabaseSettings);
        if (this.MutableConfig.IsAnalyticsAppInstalled)
        {
            this.ApplyDbChangesInternal(HelpDeskConfigModel.AnalyticsConnectionStringNameToDatabaseMap, this.MutableConfig.DatabaseSettings);
        }
    }

    /// <summary>
    /// Applies and persists the changes from Database Settings
    /// </summary>
    private void ApplyDbChangesInternal(IReadOnlyDictionary<string, string> connectionStringNameToDatabaseMap, DatabaseSettingsModel databaseSettings)
    {
        for (int index = 0; index < this.MutableConfig.ConnectionStringsConfig.ConnectionStrings.Count; index++)
        {
            ConnectionStringSettings connectionStringSettings = MutableConfig.ConnectionStringsConfig.ConnectionStrings[index];
            // Connection strings not in this map are logged and left unchanged. The analytics pass
            // calls this again with its own map.
            if (!connectionStringNameToDatabaseMap.ContainsKey(connectionStringSettings.Name))
            {
                string message = string.Format(CultureInfo.InvariantCulture, "Connection string {0} not found in the Connection String to Database map.", connectionStringSettings.Name);
                Log.Warn(message);
                continue;
            }

            var connectionStringBuilder = new DefaultConnectionStringBuilder(connectionStringNameToDatabaseMap[connectionStringSettings.Name]);
            connectionStringSettings.ConnectionString = connectionStringBuilder.BuildConnectionString(databaseSettings);
        }
    }
}
