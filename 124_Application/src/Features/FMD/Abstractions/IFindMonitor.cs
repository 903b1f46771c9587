namespace Application.Features.FMD.Abstractions;

public interface IFindMonitor
{
    Task Initialize();
    
    string GetMonitorType();

    /// <summary>
    /// Start find monitor task
    /// </summary>
    Task<object> Monitor();
}
