/*
 * Builds the upload message for a finished cook and sends it to the server. The handler combines
 * the cook's result and context with a device id from the configuration query, carrier and build
 * from the system details API, and a battery id. It returns the comm manager's reply, which may be
 * null, with the outgoing message's length copied onto it.
 */
using Application.Abstractions;
using Application.Core.Comm;
using Application.Core.Comm.Contracts.DeviceMux;
using Application.Core.MobiControl;
using Application.Features.OI.Cook.Cookers.SmartBattery;
using Domain.ValueObjects;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Application.Features.OI.Cook;

internal class IamCookedHandler : IRequestHandler<IamCooked, CookedDataMessage>
{
  private readonly ILogger<IamCookedHandler> _logger;

  private readonly ICommManagerService _comm;

  private readonly ISender _sender;

  private readonly ISystemDetailsApi _systemDetails;
  private readonly IExternalApi<SmartBatteryInfo> _smartBatteryApi;

  public IamCookedHandler(ILogger<IamCookedHandler> logger, ICommManagerService comm, ISender sender,
    ISystemDetailsApi systemDetailsApi, IExternalApi<SmartBatteryInfo> smartBatteryApi)
  {
    _logger = logger;
    _comm = comm;
    _sender = sender;
    _systemDetails = systemDetailsApi;
    _smartBatteryApi = smartBatteryApi;
  }

  public async Task<CookedDataMessage> Handle(IamCooked cook, CancellationToken token)
  {
    _logger.LogInformation("Cook result for {Span} => {@Result}", cook.Context.Period, cook.Result);

    var mcConfig = await _sender.Send(new GetMobiControlConfigQuery(), token);
    var sysInfo = await _systemDetails.GetSystemDetails();
    // Period bounds are sent as UTC Unix milliseconds. TimeOffset carries the local offset in
    // minutes, for example 120 at UTC+2 or -300 at UTC-5. Unlisted apps are replaced by an empty
    // list unless the context marks them as due.
    var message = new CookedDataMessage
    {
      Flags = 63, // all flags
      DeviceId = mcConfig.DeviceId,
      TimeOffset = (int)DateTimeOffset.Now.Offset.TotalMinutes,
      TimeStart = cook.Context.Period.StartTime.ToUniversalTime().ToUnixTimeMilliseconds(),
      TimeEnd = cook.Context.Period.EndTime.ToUniversalTime().ToUnixTimeMilliseconds(),
      Carrier = sysInfo.Carrier,
      Config = "",
      VersionCode = _systemDetails.DorriRoBuild(),
      BatteryId = await GetBatteryId(),
      ListedApps = cook.Result.ListedApps,
      UnlistedApps = cook.Context.SendUnlistedApps ? cook.Result.UnListedApps : new List<UnlistedAppData>(0),
      LocationDatas = cook.Result.LocationDatas,
      DeviceDatas = cook.Result.DeviceDatas,
      SmartBatteryDatas = cook.Result.SmartBatteryDatas,
      WifiInfos = cook.Result.WifiInfos,
      WifiDatas = cook.Result.WifiDatas
    };

    var sentMessage = await _comm.SendCookedDataMessage(message);
    // CookerService stores this length as last_cook_size. A null reply skips the copy, and
    // CookerService treats it as status 0.
    if (sentMessage != null)
    {
      sentMessage.Length = message.Length;
    }

    return sentMessage;
  }

  private async Task<string> GetBatteryId()
  {
    // Only the first record from the battery stream is used. With no record, the battery id is an
    // empty string.
    var batInfo = await _smartBatteryApi.Fetch().FirstOrDefaultAsync();
    if (batInfo is null)
    {
      return "";
    }

    return batInfo.BatteryId;
  }
}
