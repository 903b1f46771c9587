using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unity;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Engine
{
    /// <summary>
    /// Resolves a task by its registered name, sets its settings and runs it.
    /// </summary>
    public class WorkflowEngine : IWorkflowEngine
    {
        public Task<IWorkflowTaskResult> ExecuteSubWorkflow(string name, IDictionary<string, string> parameters, IUnityContainer container)
        {
            ArgumentNullException.ThrowIfNull(container);
            return Task.Run(() => Execute(container.Resolve<IWorkflowTask>(name), parameters, container));
        }

        /// <summary>
        /// Sets each setting on the task's public writable property of that name (unless the
        /// property is marked Ignore) and runs the task. A value is taken as it is for a string
        /// property, converted for a simple type and read as JSON otherwise.
        /// </summary>
        public static IWorkflowTaskResult Execute(IWorkflowTask task, IDictionary<string, string> settings, IUnityContainer container)
        {
            ArgumentNullException.ThrowIfNull(task);
            foreach (var setting in settings ?? new Dictionary<string, string>())
            {
                var property = task.GetType().GetProperty(setting.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null || !property.CanWrite || property.GetCustomAttribute<WorkflowTaskSettingsAttribute>()?.Ignore == true)
                {
                    continue;
                }

                property.SetValue(task, Convert(setting.Key, setting.Value, property.PropertyType));
            }

            if (task is ISubWorkflowTask subWorkflow)
            {
                subWorkflow.Container = container;
            }

            return task.Execute();
        }

        private static object Convert(string name, string value, Type type)
        {
            if (value == null || type == typeof(string) || type == typeof(object))
            {
                return value;
            }

            try
            {
                var converter = TypeDescriptor.GetConverter(type);
                return converter.CanConvertFrom(typeof(string)) && !type.IsArray
                    ? converter.ConvertFromInvariantString(value)
                    : JsonConvert.DeserializeObject(value, type);
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is NotSupportedException || e is ArgumentException)
            {
                throw new WorkflowParameterException(string.Format(CultureInfo.InvariantCulture, "{0} is not a valid {1}", name, type.Name), e);
            }
        }
    }
}
