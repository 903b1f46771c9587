namespace Dratavo.DependencyInjection.Abstractions
{
    /// <summary>
    /// Kind of application that hosts the container.
    /// </summary>
    public enum ApplicationHostType
    {
        BackgroundService
    }
}
