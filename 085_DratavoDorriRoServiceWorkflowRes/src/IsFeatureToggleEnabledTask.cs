namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    #region Namespaces

    using log4net;

    using Dratavo.DorriRo.Framework.Core;


    #endregion

    /// <summary>
    /// Represents a task that checks if a given feature toggle is enabled or not.
    /// </summary>
    public class IsFeatureToggleEnabledTask : IWorkflowTask
    {
        #region Static Fields

        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(IsFeatureToggleEnabledTask));

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="IsFeatureToggleEnabledTask" /> class.
        /// </summary>
        public IsFeatureToggleEnabledTask()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the feature toggle ID.
        /// </summary>
        public string FeatureToggleId { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Executes the specified workflow task instance.
        /// </summary>
        /// <returns>Result of workflow task (<see cref="IWorkflowTaskResult" />).</returns>
        public IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            // Success is false unless the toggle is on; a null or unknown toggle ID gives whatever
            // FeatureToggles.IsEnabled returns for it.
            var result = new WorkflowTaskResult { Success = false };

            if (FeatureToggles.IsEnabled(this.FeatureToggleId))
            {
                result.Success = true;
            }

            Log.TraceEnd();

            return result;
        }

        #endregion
    }
}
