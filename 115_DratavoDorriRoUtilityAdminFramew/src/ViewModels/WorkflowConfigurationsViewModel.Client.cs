using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels
{
    public partial class WorkflowConfigurationsViewModel
    {
        /// <summary>
        /// Saves the configuration's workflows to a file the user picks, in the form
        /// ReadWorkflowConfiguration reads back.
        /// </summary>
        private static void SaveWorkflowConfiguration(WorkflowConfigurationModel workflowConfiguration)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                DefaultExt = ".json",
                Filter = "JSON Files (*.json)|*.json|All Files (*.*)|*.*",
                FileName = workflowConfiguration.Name + ".json"
            };
            if (Directory.Exists(DefaultWorkflowConfigurationDirectory))
            {
                dialog.InitialDirectory = DefaultWorkflowConfigurationDirectory;
            }

            if (dialog.ShowDialog() == true)
            {
                File.WriteAllText(dialog.FileName, JsonConvert.SerializeObject(workflowConfiguration.Workflows, Formatting.Indented));
            }
        }
    }

    /// <summary>
    /// A named set of custom workflows uploaded to the workflow service.
    /// </summary>
    public class WorkflowConfigurationModel
    {
        public int? WorkflowConfigurationId { get; set; }

        public string Name { get; set; }

        public IEnumerable<WorkflowModel> Workflows { get; set; }
    }

    /// <summary>One workflow definition, kept as the JSON object it was read from.</summary>
    [JsonConverter(typeof(WorkflowModelConverter))]
    public class WorkflowModel
    {
        public JObject Definition { get; set; }

        private sealed class WorkflowModelConverter : JsonConverter<WorkflowModel>
        {
            public override WorkflowModel ReadJson(JsonReader reader, Type objectType, WorkflowModel existingValue, bool hasExistingValue, JsonSerializer serializer)
                => new WorkflowModel { Definition = JObject.Load(reader) };

            public override void WriteJson(JsonWriter writer, WorkflowModel value, JsonSerializer serializer)
                => (value.Definition ?? new JObject()).WriteTo(writer);
        }
    }

    /// <summary>
    /// Client of the workflow service's "WorkflowConfigurations" endpoints; a failed request
    /// throws RestRequestException with the status code and response text.
    /// </summary>
    public class WorkflowConfigurationServiceClient : BasicConnection
    {
        private const string Endpoint = "WorkflowConfigurations";

        public WorkflowConfigurationServiceClient(IRestApiConfig restApiConfig) : base(restApiConfig)
        {
        }

        public async Task<IEnumerable<WorkflowConfigurationModel>> GetWorkflowConfigurations()
            => await Read<List<WorkflowConfigurationModel>>(await Connection.HttpGetAsync(Endpoint));

        public async Task<WorkflowConfigurationModel> AddWorkflowConfiguration(WorkflowConfigurationModel configuration)
            => await Read<WorkflowConfigurationModel>(await Connection.HttpPostAsync(Endpoint, Json(configuration)));

        public async Task<WorkflowConfigurationModel> UpdateWorkflowConfiguration(int id, WorkflowConfigurationModel configuration)
            => await Read<WorkflowConfigurationModel>(await Connection.HttpPutAsync(Endpoint, Json(configuration), null, id.ToString(System.Globalization.CultureInfo.InvariantCulture)));

        public async Task RemoveWorkflowConfiguration(int id)
            => await Read<object>(await Connection.HttpDeleteAsync(Endpoint, null, null, id.ToString(System.Globalization.CultureInfo.InvariantCulture)));

        private static HttpContent Json(object value)
            => new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");

        private static async Task<T> Read<T>(HttpResponseMessage response)
        {
            var content = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new RestRequestException(response.ReasonPhrase, response.StatusCode, content);
            }

            return string.IsNullOrEmpty(content) ? default : JsonConvert.DeserializeObject<T>(content);
        }
    }
}
