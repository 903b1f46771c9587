namespace Application.Features.FMD.Interfaces;

public interface IFindMonitor
{
    Task Initialize() => Task.CompletedTask;
    
    string GetMonitorType();

    /// <summary>
    /// Start find monitor task
    /// </summary>
    Task<object> Monitor();
}
