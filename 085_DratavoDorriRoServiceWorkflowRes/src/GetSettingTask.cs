using log4net;

using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Gets a setting from the configuration table.
    /// </summary>
    [WorkflowTaskSettings(OutputType = typeof(string))]
    public class GetSettingTask : IWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GetSettingTask));

        private ISettingsDataProvider _settingsDataProvider;

        /// <summary>
        /// Gets or sets Setting name to be used.
        /// </summary>
        public string Setting { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetSettingTask"/> class.
        /// </summary>
        /// <param name="settingsDataProvider">Data Provider for Settings</param>

        public GetSettingTask(
              ISettingsDataProvider settingsDataProvider
        )
        {
            _settingsDataProvider = settingsDataProvider;
        }

        /// <inheritdoc />
        public IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();
            // A missing setting name is a parameter error and throws, unlike an unknown setting,
            // which only returns an unsuccessful result with no output.
            if (string.IsNullOrWhiteSpace(Setting))
            {
                throw new WorkflowParameterException("Setting is a required parameter for this task");
            }

            WorkflowTaskResult result = new WorkflowTaskResult();
            var settings = _settingsDataProvider.Get(Setting);
            if (settings is not null)
            {
                result.Success = true;
                // Output is the raw Data value, which may itself be null while Success is true.
                result.Output = settings.Data;
            }
            Log.TraceEnd();
            return result;
        }
    }
}
