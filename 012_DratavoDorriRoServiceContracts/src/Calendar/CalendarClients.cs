using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Calendar;

/// <summary>
/// REST client of the calendar service, created through IServiceClientFactory.
/// </summary>
[ServiceClient("calendar")]
public interface IWorkingHoursDefinitionService : IBasicConnection
{
}

/// <summary>
/// REST client of the calendar service, created through IServiceClientFactory.
/// </summary>
[ServiceClient("calendar")]
public interface IHolidayService : IBasicConnection
{
}

/// <summary>
/// REST client of the calendar service, created through IServiceClientFactory.
/// </summary>
[ServiceClient("calendar")]
public interface ITimeZoneService : IBasicConnection
{
}

/// <summary>
/// REST client of the calendar service, created through IServiceClientFactory.
/// </summary>
[ServiceClient("calendar")]
public interface IWorkingHoursCalculatorService : IBasicConnection
{
}
