namespace Dratavo.DorriRo.Service.Workflow.RestApi
{
    /// <summary>
    /// One step of a workflow. The engine sets the task's public properties from the step's
    /// settings (all but those marked <see cref="WorkflowTaskSettingsAttribute.Ignore"/>), then
    /// runs it.
    /// </summary>
    public interface IWorkflowTask
    {
        IWorkflowTaskResult Execute();
    }

    /// <summary>
    /// What a task hands back: whether it succeeded, its output for the next steps and its log.
    /// </summary>
    public interface IWorkflowTaskResult
    {
        bool Success { get; set; }

        object Output { get; set; }

        string Log { get; set; }
    }

    public class WorkflowTaskResult : IWorkflowTaskResult
    {
        public bool Success { get; set; }

        public object Output { get; set; }

        public string Log { get; set; }
    }
}
