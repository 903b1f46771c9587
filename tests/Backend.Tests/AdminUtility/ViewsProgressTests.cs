using Dratavo.DorriRo.Utility.Admin.Framework.Data;
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;
using Xunit;

namespace Backend.Tests.AdminUtility;

// The save progress dialog's view model (115): the pages module counts a save as done when the progress
// reached the first step, and shows the error of the step that failed.
public class ViewsProgressTests
{
    [Fact]
    public async Task AFailingStepStopsTheRunAndTheResultKeepsTheProgressReachedAndTheError()
    {
        var viewModel = new ProgressViewModel();
        var done = new TaskCompletionSource<ProgressResult>();
        viewModel.ProgressWorkCompleteCallback = done.SetResult;
        var failure = new InvalidOperationException("restart failed");
        var lastStepRan = false;

        viewModel.ProgressActions = new[]
        {
            new ProgressAction { Status = "Saving", Action = () => { }, NextProgressStep = 33 },
            new ProgressAction { Status = "Restarting", Action = () => throw failure, NextProgressStep = 66 },
            new ProgressAction { Status = "Restarting", Action = () => lastStepRan = true, NextProgressStep = 100 },
        };
        var result = await done.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(33, result.Progress);
        Assert.Same(failure, result.Error);
        Assert.False(lastStepRan);
    }
}
