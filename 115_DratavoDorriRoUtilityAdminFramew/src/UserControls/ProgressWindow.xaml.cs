using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Utility.Admin.Framework.Data;
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;
using System;

namespace Dratavo.DorriRo.Utility.Admin.Framework.UserControls
{
    public partial class ProgressWindow : BaseWindow
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows progress window. This method is blocking until all progress work is complete or the work has been
        /// aborted.
        /// </summary>
        /// <param name="title">Window title</param>
        /// <param name="actions">List of progress actions</param>
        /// <returns>Progress result with all the work results</returns>
        /// <exception cref="ArgumentException"></exception>
        public static ProgressResult ShowProgress(string title, params ProgressAction[] actions)
        {
            // A null or empty action list throws before any window is created.
            if (actions.IsNullOrEmpty())
            {
                throw new ArgumentException($"Progress actions list must contain one or more items");
            }

            var window = new ProgressWindow();
            var viewModel = window.DataContext as ProgressViewModel;
            ProgressResult result = null;
            viewModel.Title = title;
            viewModel.ProgressActions = actions;
            // The callback captures the result and closes the window, which ends the blocking
            // OpenWindow call below.
            viewModel.ProgressWorkCompleteCallback += r =>
            {
                result = r;
                window.Close();
            };

            window.OpenWindow();
            // Stays null if the window closes without the completion callback having run.
            return result;
        }
    }
}
