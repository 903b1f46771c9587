/*
 * Turns the Task Scheduler task batch_DRATAVO_DorriRo on or off, searching all folders, throwing
 * InvalidOperationException when it is missing, and saving the change through RegisterChanges.
 */
using System;
using Microsoft.Win32.TaskScheduler;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Utils
{
    class TaskSchedulerHelper
    {
        public static void EnableBatchImportTask(bool enabled)
        {
            var task = TaskService.Instance.FindTask("batch_DRATAVO_DorriRo", true);
            if (task == null)
            {
                throw new InvalidOperationException("Task not found");
            }

            task.Definition.Settings.Enabled = enabled;
            task.RegisterChanges();
        }
    }
}
