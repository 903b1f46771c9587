/*
 * Lists, creates, replaces, downloads and deletes workflow configurations held by a REST service.
 * On page load, and after every create, upload or delete, GetWorkflowConfigurations reloads the
 * whole list and sets AreWorkflowConfigurationsSupported from whether the service answered or
 * returned 404. Create and upload read a JSON file picked in an open-file dialog into a model.
 * Each service call uses a fresh client from GetWorkflowConfigurationServiceClient. That client
 * reads system database and OAuth settings, resolves the local API client into a JWT audience, and
 * attaches a signed token carrying a SystemAdmin claim.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Net;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Service.Client;
using Dratavo.DorriRo.Service.Contracts.Workflow;
using Dratavo.DorriRo.Service.SystemManagement.Database.Interface;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels
{
    [ExportViewModel]
    public partial class WorkflowConfigurationsViewModel : HelpDeskPageViewModel
    {
        /// <summary>
        /// Backing field; a change raises three notifications because the two visibility properties
        /// below are derived from it.
        /// </summary>
        private bool _areWorkflowConfigurationsSupported;

        /// <summary>
        /// Static, so one cache is shared by every instance; it is only handed to the API client
        /// provider when a client is built.
        /// </summary>
        public static ICacheStorage Cache { get; set; }

        public WorkflowConfigurationsViewModel(IEventAggregator eventAggregator, IMutableHelpDeskConfig mutableConfig,
            ILiveHelpDeskConfig liveConfig, IEncryptionManager encryptionManager) : base(eventAggregator, mutableConfig)
        {
            LiveConfig = liveConfig;

            WorkflowConfigurations = new ObservableCollection<WorkflowConfigurationModel>();

            CreateConfigurationCommand = new DelegateCommand(OnCreateConfiguration);
            DownloadConfigurationCommand = new DelegateCommand<WorkflowConfigurationModel>(OnDownloadConfiguration);
            UploadConfigurationCommand = new DelegateCommand<WorkflowConfigurationModel>(OnUploadConfiguration);
            DeleteConfigurationCommand = new DelegateCommand<WorkflowConfigurationModel>(OnDeleteConfiguration);

            EncryptionManager = encryptionManager;
        }

        public bool AreWorkflowConfigurationsSupported
        {
            get { return _areWorkflowConfigurationsSupported; }
            private set
            {
                // Notifications fire only on a real change.
                if (_areWorkflowConfigurationsSupported != value)
                {
                    _areWorkflowConfigurationsSupported = value;
                    NotifyPropertyChanged("AreWorkflowConfigurationsSupported");
                    NotifyPropertyChanged("AreWorkflowConfigurationsVisible");
                    NotifyPropertyChanged("AreWorkflowConfigurationsHidden");
                }
            }
        }

        public bool AreWorkflowConfigurationsVisible => AreWorkflowConfigurationsSupported;
        public bool AreWorkflowConfigurationsHidden => !AreWorkflowConfigurationsSupported;

        public ObservableCollection<WorkflowConfigurationModel> WorkflowConfigurations { get; private set; }

        public DelegateCommand CreateConfigurationCommand { get; private set; }
        public DelegateCommand<WorkflowConfigurationModel> DownloadConfigurationCommand { get; private set; }
        public DelegateCommand<WorkflowConfigurationModel> UploadConfigurationCommand { get; private set; }
        public DelegateCommand<WorkflowConfigurationModel> DeleteConfigurationCommand { get; private set; }

        /// <summary>
        /// Under the common application data folder; used only as the dialog's starting folder, and
        /// only when it exists.
        /// </summary>
        private static string DefaultWorkflowConfigurationDirectory =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"DRATAVO\ValraNix\CustomWorkflows");

        private ILiveHelpDeskConfig LiveConfig { get; set; }
        private IEncryptionManager EncryptionManager { get; }

        protected override async void OnPageLoad()
        {
            await GetWorkflowConfigurations();
        }

        /// <summary>
        /// Returns null when the dialog is cancelled or the JSON fails to parse, after showing a
        /// message; callers treat null as nothing to do. The file name without extension becomes
        /// the configuration name, e.g. "Returns.json" gives "Returns".
        /// </summary>
        private static WorkflowConfigurationModel ReadWorkflowConfiguration()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.DefaultExt = ".json";
            ofd.Filter = "JSON Files (*.json)|*.json|All Files (*.*)|*.*";

            var defaultFolder = DefaultWorkflowConfigurationDirectory;
            if (Directory.Exists(defaultFolder))
            {
                ofd.InitialDirectory = defaultFolder;
            }

            WorkflowConfigurationModel workflowConfiguration = null;
            if (ofd.ShowDialog() == true)
            {
                string fileName = ofd.FileName;
                string workflowConfigurationJson = File.ReadAllText(fileName);

                // With Populate, members missing from the JSON take the values of their
                // DefaultValue attributes.
                JsonSerializerSettings settings = new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Populate };

                try
                {
                    // The file must hold a JSON array of workflows; any other shape raises a
                    // JsonException, which is caught below.
                    var workflows = JsonConvert.DeserializeObject<IEnumerable<WorkflowModel>>(workflowConfigurationJson, settings);
                    workflowConfiguration = new WorkflowConfigurationModel { Name = Path.GetFileNameWithoutExtension(fileName), Workflows = workflows };
                }
                catch (JsonException)
                {
                    MessageBox.Show(Resources.Error_Invalid_Workflow_Configuration, Resources.Workflows_Caption);
                }
            }

            return workflowConfiguration;
        }

        private async Task GetWorkflowConfigurations()
        {
            var workflowsConfigClient = GetWorkflowConfigurationServiceClient();

            // A 404 means the installed service version does not support this feature
            try
            {
                var configurations = await workflowsConfigClient.GetWorkflowConfigurations();
                // The list is cleared only after a successful fetch, so a failed request leaves
                // the previous items in place.
                WorkflowConfigurations.Clear();
                foreach (var workflowConfiguration in configurations)
                {
                    WorkflowConfigurations.Add(workflowConfiguration);
                }

                AreWorkflowConfigurationsSupported = true;
            }
            catch (RestRequestException e)
            {
                // Other status codes leave both the flag and the list unchanged.
                if (e.StatusCode == HttpStatusCode.NotFound)
                {
                    AreWorkflowConfigurationsSupported = false;
                }
            }
        }

        private async void OnCreateConfiguration()
        {
            // A cancelled or unreadable file returns null and ends the handler without calling the
            // service.
            var workflowConfiguration = ReadWorkflowConfiguration();
            if (workflowConfiguration != null)
            {
                var workflowsConfigClient = GetWorkflowConfigurationServiceClient();

                try
                {
                    workflowConfiguration = await workflowsConfigClient.AddWorkflowConfiguration(workflowConfiguration);
                }
                catch (RestRequestException ex)
                {
                    // A rejected add shows the service's response text; the list is reloaded
                    // whether or not the add succeeded.
                    MessageBox.Show(ex.ResponseContent, Resources.Error_Invalid_Workflows);
                }

                await GetWorkflowConfigurations();
            }
        }

        private void OnDownloadConfiguration(WorkflowConfigurationModel workflowConfiguration)
        {
            SaveWorkflowConfiguration(workflowConfiguration);
        }

        private async void OnUploadConfiguration(WorkflowConfigurationModel existingWorkflowConfiguration)
        {
            var workflowConfiguration = ReadWorkflowConfiguration();
            if (workflowConfiguration != null)
            {
                // The file's content replaces the selected entry. Its id and name are kept, so the
                // service updates that record and the name does not change to the new file's name.
                workflowConfiguration.WorkflowConfigurationId = existingWorkflowConfiguration.WorkflowConfigurationId;
                workflowConfiguration.Name = existingWorkflowConfiguration.Name;

                var workflowsConfigClient = GetWorkflowConfigurationServiceClient();
                try
                {
                    // The selected entry must carry an id, since Value throws when the nullable id
                    // is empty.
                    workflowConfiguration = await workflowsConfigClient.UpdateWorkflowConfiguration(existingWorkflowConfiguration.WorkflowConfigurationId.Value, workflowConfiguration);
                }
                catch (RestRequestException ex)
                {
                    MessageBox.Show(ex.ResponseContent, Resources.Error_Invalid_Workflows);
                }

                await GetWorkflowConfigurations();
            }
        }

        private async void OnDeleteConfiguration(WorkflowConfigurationModel workflowConfiguration)
        {
            var workflowsConfigClient = GetWorkflowConfigurationServiceClient();
            // Deletes by id, then reloads the list so the removed entry disappears.
            await workflowsConfigClient.RemoveWorkflowConfiguration(workflowConfiguration.WorkflowConfigurationId.Value);
            await GetWorkflowConfigurations();
        }

        private WorkflowConfigurationServiceClient GetWorkflowConfigurationServiceClient()
        {
            // A new client and a new token are built on every call, so no authentication state is
            // shared between requests.
            var workflowsConfigClient = new WorkflowConfigurationServiceClient(LiveConfig.RestApis.GetConfig("workflowRestApi"));

            var appConfigManager = new Dratavo.DorriRo.Framework.Core.Configuration.ConfigurationManager();
            // The API client settings and the local API client record both come from the system
            // database named by the SystemDatabaseConnection connection string.
            string systemDatabaseConnectionString = appConfigManager.GetConnectionString("SystemDatabaseConnection");
            var settingsDataProvider = new SettingsDataProvider(systemDatabaseConnectionString);
            var defaultConfigurationProvider = new DefaultConfigurationProvider(settingsDataProvider);
            ApiClientConfig apiClientConfig = defaultConfigurationProvider.ReadConfiguration<ApiClientConfig>();

            var apiClientDataProvider = new ApiClientDataProvider(systemDatabaseConnectionString);
            OAuthConfigSection oauthConfig = appConfigManager.GetSection<OAuthConfigSection>("oAuthConfig");
            // The JWT token key, the API client store, the OAuth section and the shared Cache
            // resolve the local API client, which is converted into the audience the token is
            // issued for.
            JwtAudience jwtAudience = new DefaultReadOnlyApiClientProvider(
                EncryptionManager.GetEncryptionKey(EncryptionKeyName.JwtToken), 
                apiClientDataProvider,
                oauthConfig,
                Cache)
                .GetLocalApiClient()
                .ToJwtAudience(apiClientConfig);

            var tokenGenerator = new TokenGenerator(appConfigManager, jwtAudience, EncryptionManager);
            var identity = new ClaimsIdentity(new GenericIdentity("WorkflowService"));
            // The identity is named WorkflowService and carries SystemAdmin set to "true", so the
            // generated token carries those claims.
            identity.AddClaim(new Claim("SystemAdmin", "true"));
            string token = tokenGenerator.GenerateHelpDeskToken(identity);

            // The token goes onto the client's connection before the client is returned, so every
            // call through this client uses it.
            workflowsConfigClient.Connection.ApplyToken(token);

            return workflowsConfigClient;
        }
    }
}
