using System;

namespace Dratavo.DorriRo.Service.Workflow.RestApi
{
    /// <summary>
    /// On a task class: the type of the output it hands back. On a task or a property: Ignore
    /// keeps it out of the settings the engine sets.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class WorkflowTaskSettingsAttribute : Attribute
    {
        public bool Ignore { get; set; }

        public Type OutputType { get; set; }
    }
}
