/*
 * Ticket operations for the REST layer are checked here and then handed to injected providers for
 * tickets, activities, devices, watchers and attachments. Some calls enrich or act through other
 * services, using clients made by the client factory; each client gets a help-desk token built
 * from the caller's claims plus a "Service" claim naming the target. Device association changes
 * publish one message per device after the provider has stored them. Attachment reads turn
 * activity details into named streams, and can put a SHA-256 of the content into each name. The
 * only state is the set of dependencies fixed in the constructor, so calls share nothing else.
 */
using Dratavo.Utilities;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Attachment;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Contracts.Snapshot;
using Dratavo.DorriRo.Service.Ticket.Model;
using Dratavo.DorriRo.Service.Ticket.RestApi.Providers;
using System.Globalization;
using System.Security.Claims;
using System.Security.Cryptography;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.Contracts.Group;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using CsvSearch = Dratavo.DorriRo.Service.Contracts.Ticket.CsvSearch;
using SingleFileDownloadModel = Dratavo.DorriRo.Service.Contracts.Attachment.SingleFileDownloadModel;
using SyncStatus = Dratavo.DorriRo.Service.Ticket.Model.SyncStatus;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Services
{
  /// <summary>
  /// Every member either checks its arguments and forwards to a provider, or combines several
  /// providers and remote services. The fields are readonly and set once, so nothing here changes
  /// between requests.
  /// </summary>
  internal class DorriRoTicketService : IXSightTicketService
  {
    private readonly ITicketDeviceProvider _devices;
    private readonly ITicketWatcherProvider _watchers;
    private readonly ITicketActivityProvider _activity;
    private readonly IServiceClientFactory _clientFactory;
    private readonly ITokenGenerator _tokenGenerator;
    private readonly ITicketProvider _ticket;
    private readonly IAttachmentProvider _attachment;
    private readonly IMessenger _messenger;
    private readonly IMobiControlClientProvider _mobiControlClientProvider;
    private readonly IConfigurationProvider _configurationProvider;
    /// <summary>
    /// Sent as ElementType in both the association and dissociation messages.
    /// </summary>
    private const string Resource = "device-association";

    public DorriRoTicketService(ITicketDeviceProvider ticketDeviceProvider,
      ITicketWatcherProvider ticketWatcherProvider,
      ITicketProvider ticketProvider,
      ITicketActivityProvider ticketActivityProvider,
      IAttachmentProvider attachmentProvider,
      IServiceClientFactory clientFactory,
      ITokenGenerator tokenGenerator, IMessenger messenger, IMobiControlClientProvider mobiControlClientProvider,
      IConfigurationProvider configurationProvider)
    {
      _devices = ticketDeviceProvider;
      _watchers = ticketWatcherProvider;
      _ticket = ticketProvider;
      _activity = ticketActivityProvider;
      _clientFactory = clientFactory;
      _tokenGenerator = tokenGenerator;
      _attachment = attachmentProvider;
      _messenger = messenger;
      _mobiControlClientProvider = mobiControlClientProvider;
      _configurationProvider = configurationProvider;
    }

    /// <summary>
    /// An empty user id or null parameters are rejected before the provider is reached; isSsp is
    /// passed through unchecked.
    /// </summary>
    public async Task<TicketDashboard> GetTicketDashboardData(Guid userId, TicketsParameters parameters, bool isSsp)
    {
      if (userId == Guid.Empty)
      {
        throw new ArgumentException(nameof(userId));
      }

      ArgumentNullException.ThrowIfNull(parameters);
      return await _ticket.GetTicketDashboardData(userId, parameters, isSsp);
    }

    public async Task<ExtendedTicketModel> GetTicket(int ticketId, Guid userId, bool isWfsRole)
    {
      // A caller in the WFS role may pass an empty user id; any other caller must supply one.
      if (!isWfsRole && userId == Guid.Empty)
      {
        throw new ArgumentException(nameof(userId));
      }

      if (ticketId <= 0)
      {
        throw new ArgumentException(nameof(ticketId));
      }

      // The group type comes from configuration on each call, so a settings change takes effect
      // without a restart: Enabled true selects External, false selects Normal.
      var groupTypeId = _configurationProvider.ReadConfiguration<ExternalIncident.Implementation.Models.ExternalIncidentSettings>()
        .Enabled
        ? GroupTypeId.External
        : GroupTypeId.Normal;
      return await _ticket.GetTicket(ticketId, userId, isWfsRole, groupTypeId);
    }

    public async Task<ExtendedTicketModel> GetTicketUpdateDevices(int ticketId, ClaimsIdentity claimsIdentity,
      bool isWfsRole)
    {
      if (ticketId <= 0)
      {
        throw new ArgumentException(nameof(ticketId));
      }

      ArgumentNullException.ThrowIfNull(claimsIdentity);

      // The user id is read from the "UserId" claim. If the claim is missing, the null-forgiving
      // access throws NullReferenceException; if its value is not a Guid, Guid.Parse throws
      // FormatException.
      var userId = Guid.Parse(claimsIdentity.Claims
        .FirstOrDefault(claim => claim.Type == "UserId")!.Value.ToString());
      var ticket = await GetTicket(ticketId, userId, isWfsRole);
      // A null ticket, or one with no devices, is returned as is, so callers can receive null
      // here.
      if (ticket is null || ticket.Devices is null || ticket.Devices.Length is 0)
      {
        return ticket!;
      }

      // The ids of all known MobiControl connections are gathered as strings and passed to
      // GetDevices as its last argument.
      var managedDevices = (await _mobiControlClientProvider.GetAllMConnections())
        .Select(c => c.Id.ToString())
        .ToArray();

      var deviceService = _clientFactory.CreateServiceClient<IDeviceService>();
      deviceService.Connection.ApplyToken(_tokenGenerator.GenerateHelpDeskToken(claimsIdentity,
        new Claim("Service", "Device")));
      // Devices whose Family is "Unmanaged" are not looked up, so they keep the data stored on the
      // ticket.
      var devicesFilter = ticket.Devices.Where(d => d.Family != "Unmanaged").Select(d => d.DeviceId).ToArray();
      if (devicesFilter.Any())
      {
        var devices = await deviceService.GetDevices(devicesFilter, null, null, null, managedDevices);
        // Each returned device overwrites, in place, the first ticket entry with the same
        // DeviceId. Ticket devices that are not returned keep their old entry, and returned
        // devices with no match are dropped.
        devices.ToList().ForEach(d =>
        {
          var index = ticket.Devices.ToList().FindIndex(device => d.DeviceId == device.DeviceId);
          if (index != -1)
          {
            ticket.Devices[index] = d;
          }
        });
      }

      return ticket;
    }

    public async Task<IEnumerable<TicketSearch>> SearchTicketsForLink(Guid userId, int ticketId, string groupList,
      string searchString)
    {
      if (userId == Guid.Empty)
      {
        throw new ArgumentException(nameof(userId));
      }

      if (ticketId <= 0)
      {
        throw new ArgumentException(nameof(ticketId));
      }

      return await _ticket.SearchTicketsForLink(userId, ticketId, groupList, searchString);
    }
    
    /// <summary>
    /// A null search is checked before the user id, so it raises ArgumentNullException even when
    /// the user id is also empty.
    /// </summary>
    public async Task<string> SearchTicketsForExport(Guid userId, CsvSearch search)
    {
      ArgumentNullException.ThrowIfNull(search);
      if (userId == Guid.Empty)
      {
        throw new ArgumentException(nameof(userId));
      }
      
      return await _ticket.SearchTicketsForExport(userId, search);
    }

    /// <summary>
    /// Neither id is checked. The two wrappers below fill one id and leave the other null, and the
    /// provider applies the filter.
    /// </summary>
    public async Task<IEnumerable<ActivityEntity>> GetActivity(int? ticketId, int? activityId)
    {
      return await _activity.GetActivity(ticketId, activityId);
    }

    public async Task<ActivityEntity> GetActivityWithNoTicketId(int activityId)
    {
      if (activityId <= 0)
      {
        throw new ArgumentException(nameof(activityId));
      }

      // Returns null when the provider finds no activity with this id.
      return (await GetActivity(null, activityId)).FirstOrDefault();
    }

    public async Task<IEnumerable<ActivityEntity>> GetActivities(int ticketId)
    {
      if (ticketId <= 0)
      {
        throw new ArgumentException(nameof(ticketId));
      }
      return await GetActivity(ticketId, null);
    }

    public async Task<IEnumerable<ActivityEntity>> GetActivitiesByReferenceIds(int ticketId, IEnumerable<Guid> activityIds)
    {
      if (ticketId <= 0)
      {
        throw new ArgumentException(nameof(ticketId));
      }
      // A null id list becomes an empty collection, so the provider never receives null.
      activityIds ??= [];
      return await _activity.GetActivitiesByReferenceIds(activityIds, ticketId);
    }

    /// <summary>
    /// The device must be associated with the ticket and known to the device service;
    /// GetDeviceForSnapshotActivity enforces this before the snapshot service is called with a
    /// Snapshot-scoped token.
    /// </summary>
    public async Task<SnapshotModel> CreateDeviceSnapshot(string deviceId, int ticketId, ClaimsIdentity identity)
    {
      if (string.IsNullOrWhiteSpace(deviceId))
      {
        throw new ArgumentException("DeviceId cannot be null or empty.");
      }

      var device = await GetDeviceForSnapshotActivity(deviceId, ticketId, identity);
      if (device is null)
      {
        throw new ArgumentException("Device not found.");
      }

      var snapshotService = _clientFactory.CreateServiceClient<ISnapshotService>();
      snapshotService.Connection.ApplyToken(_tokenGenerator.GenerateHelpDeskToken(identity,
        new Claim("Service", "Snapshot")));
      return await snapshotService.CreateDeviceSnapshot(device);
    }

    /// <summary>
    /// The caller's model is changed in place: its parent id and creator are set, and then its
    /// runtime type picks the provider call. As a rule, an ActivityId with a value means update and
    /// no value means create.
    /// </summary>
    public async Task<ActivityModel> CreateOrUpdateActivity(Guid? userId, int ticketId, ActivityModel activity)
    {
      ArgumentNullException.ThrowIfNull(activity);

      // Mapping to RestApi Object
      activity.ParentActivityId = ticketId;
      activity.CreationUserPublicId = userId;
      // An existing activity that is still Pending is marked Modified before dispatch; new
      // activities keep the status they arrived with.
      if(activity.ActivityId.HasValue && activity.SyncStatus == ActivitySyncStatus.Pending)
      {
        activity.SyncStatus = ActivitySyncStatus.Modified;
      }

      switch (activity)
      {
        // Attachment
        case AttachmentActivityModel attachmentActivity:
          // Creating an attachment accepts a null user id, but updating its description requires
          // one.
          return activity.ActivityId.HasValue
            ? await _activity.UpdateActivityDescription(GetRequiredUserId(userId), attachmentActivity)
            : await _activity.CreateActivityAttachment(userId, ticketId, attachmentActivity);
        // DeviceCapture
        case DeviceCaptureActivityModel devCaptureActivity:
          // A device capture that has an id but carries new FileData goes to the create path, not
          // to a description update.
          return activity.ActivityId.HasValue && devCaptureActivity.FileData is null
            ? await _activity.UpdateActivityDescription(GetRequiredUserId(userId), devCaptureActivity)
            : await _activity.CreateActivityDeviceCapture(userId, ticketId, devCaptureActivity);
        // InboundEmail
        case InboundEmailActivityModel inboundEmail:
          return !activity.ActivityId.HasValue
            ? await _activity.CreateActivityInboundEmail(GetRequiredUserId(userId), ticketId, inboundEmail)
            : await _activity.UpdateActivityInboundEmail(GetRequiredUserId(userId), ticketId, inboundEmail);
        // Note
        case NoteActivityModel note:
          return !activity.ActivityId.HasValue
            ? await _activity.CreateActivityNote(GetRequiredUserId(userId), ticketId, note)
            : await _activity.UpdateActivityNote(GetRequiredUserId(userId), ticketId, note);
        // OutboundEmail
        case OutboundEmailActivityModel outboundEmail:
          return !activity.ActivityId.HasValue
            ? await _activity.CreateActivityOutboundEmail(GetRequiredUserId(userId), ticketId, outboundEmail)
            : await _activity.UpdateActivityOutboundEmail(GetRequiredUserId(userId), outboundEmail);
        // RemoteControl
        case RemoteControlActivityModel remoteControlActivity:
          // Remote control activities can only be created; an update attempt throws
          // NotImplementedException.
          return activity.ActivityId.HasValue
            ? throw new NotImplementedException("Remote Control Update")
            : await _activity.CreateActivityDeviceRemoteControl(userId, ticketId, remoteControlActivity);
        // Snapshot
        case SnapshotActivityModel snapshotActivity when userId != Guid.Empty:
          // The guard only excludes Guid.Empty, so a null user id passes it and then fails in
          // GetRequiredUserId with InvalidOperationException.
          return !activity.ActivityId.HasValue
            ? await _activity.CreateActivityDeviceSnapshot(GetRequiredUserId(userId), ticketId, snapshotActivity)
            : await _activity.UpdateActivityDeviceSnapshot(GetRequiredUserId(userId), ticketId, snapshotActivity);
        case SnapshotActivityModel snapshotActivity:
          // With an empty user id nothing is stored; the model returns with ActivityId -1 so the
          // caller can tell it was not saved.
          snapshotActivity.ActivityId = -1;
          return snapshotActivity;
        // WorkbenchSession
        case WorkbenchSessionActivityModel session when activity.ActivityId.HasValue:
          // A workbench session that already has an id is rejected; sessions are only ever
          // created.
          throw new ArgumentException($"{activity}");
        case WorkbenchSessionActivityModel session:
          return await _activity.CreateActivityWorkbenchSession(GetRequiredUserId(userId), ticketId, session);

        default:
          // Any other activity type is rejected, with the model's ToString text as the message.
          throw new ArgumentException($"{activity}");
      }
    }

    private Guid GetRequiredUserId(Guid? userId)
    {
      // Converts an optional user id into a required one, so operations that must record a user
      // fail before the provider is called.
      return userId ?? throw new InvalidOperationException("User Id is required for this activity type");
    }

    public async Task DeleteActivities(Guid userId, IEnumerable<int> activityIds)
    {
      if (userId == Guid.Empty)
      {
        throw new ArgumentException(nameof(userId));
      }

      // An empty list is allowed and passed on; only null is rejected.
      if (activityIds is null)
      {
        throw new ArgumentNullException(nameof(activityIds));
      }

      await _activity.DeleteActivities(userId, activityIds);
    }

    public async Task<int> UpdateActivitySyncStatus(IEnumerable<Guid> activityIds, SyncStatus syncStatus)
    {
      // Enum.IsDefined rejects values cast from integers that match no named member, such as
      // (SyncStatus)99.
      if (!Enum.IsDefined(typeof(SyncStatus), syncStatus))
      {
        throw new ArgumentException(nameof(syncStatus));
      }

      // The id list is not checked; null or empty handling rests with the provider.
      return await _activity.UpdateActivitySyncStatus(activityIds, syncStatus);
    }

    public async Task<bool> AcquireTicketSyncLock(int ticketId)
    {
      if (ticketId <= 0)
      {
        throw new ArgumentException(nameof(ticketId));
      }

      // The provider's boolean result is returned as given, with no retry or waiting here.
      return await _activity.AcquireTicketSyncLock(ticketId);
    }

    public async Task<IEnumerable<AssociatedDevice>> GetAssociatedDevices(int ticketId)
    {
      if (ticketId <= 0)
      {
        throw new ArgumentException(nameof(ticketId));
      }

      var devices = await _devices.GetAssociatedDevices(ticketId);
      // The projection is lazy and runs when the result is enumerated. The composite id joins
      // connection and device: connection 12 and device "abc" give "eMC12-abc".
      return devices.Select(d => new AssociatedDevice()
      {
        DeviceId = d.DeviceId,
        SyncStatus = d.SyncStatus,
        McDeviceId = d.McDeviceId,
        McConnectionId = d.McConnectionId,
        DeviceName = d.DeviceName,
        DorriRoDeviceId = string.Format(CultureInfo.InvariantCulture, "{0}{1}-{2}", "eMC", d.McConnectionId,
          d.McDeviceId)
      });
    }

    public async Task<int> AssociateDevices(Guid userId, int ticketId, IReadOnlyCollection<string> deviceIds)
    {
      if (userId == Guid.Empty)
      {
        throw new ArgumentException(nameof(userId));
      }

      if (ticketId <= 0)
      {
        throw new ArgumentException(nameof(ticketId));
      }

      if (deviceIds.IsNullOrEmpty())
      {
        throw new ArgumentException(nameof(deviceIds));
      }

      // The provider's count is returned, but a message is published below for every requested id,
      // whatever that count is.
      var count = await _devices.AssociateDevices(userId, ticketId, deviceIds);

      foreach (var deviceId in deviceIds)
      {
        NotifyMessageForDeviceAssociation(userId, ticketId.ToString(), deviceId);
      }

      return count;
    }

    public async Task<DevicesAssociationResult> DisassociateDevices(Guid userId, int ticketId,
      IReadOnlyCollection<string> deviceIds)
    {
      if (userId == Guid.Empty)
      {
        throw new ArgumentException(nameof(userId));
      }

      if (ticketId <= 0)
      {
        throw new ArgumentException(nameof(ticketId));
      }

      if (deviceIds.IsNullOrEmpty())
      {
        throw new ArgumentException(nameof(deviceIds));
      }

      var results = await _devices.DisassociateDevices(userId, ticketId, deviceIds);
      // Only ids the provider reports as Updated are announced, so ids that were not associated
      // produce no message.
      foreach (var deviceId in results.Updated)
      {
        NotifyMessageForDeviceDissociation(userId, ticketId.ToString(), deviceId);
      }

      return results;
    }

    /// <summary>
    /// Forwarded without any argument checks, and synchronously, unlike most members here.
    /// </summary>
    public SearchResult<ExtendedTicketModel> SearchTicketsForDevice(string deviceId, string? filter, bool wfs,
      Guid userId, string order,
      int skip, int take)
    {
      return _devices.SearchTicketsForDevice(deviceId, filter, wfs,
        userId, order,
        skip, take);
    }

    /// <summary>
    /// Checks the user id and the watcher, then returns the provider's result directly.
    /// </summary>
    public int AddWatcher(Guid userId, WatcherUser watcherUser)
    {
      if (userId == Guid.Empty)
      {
        throw new ArgumentException(nameof(userId));
      }

      ArgumentNullException.ThrowIfNull(watcherUser);
      return _watchers.AddWatcher(userId, watcherUser);
    }

    /// <summary>
    /// A null or blank file id throws ArgumentException before the attachment provider is called;
    /// the provider may still return null.
    /// </summary>
    private Stream? GetFileStream(string? fileId)
    {
      ArgumentException.ThrowIfNullOrWhiteSpace(fileId);
      return _attachment.GetAttachment(fileId);
    }

    /// <summary>
    /// Each file becomes a download model holding its id and name, and the provider returns one
    /// stream for the whole set. A null or empty set throws first.
    /// </summary>
    private Stream GetZipTicketAttachments(IEnumerable<FileActivityDetails>? files)
    {
      if (files.IsNullOrEmpty())
      {
        throw new ArgumentException(nameof(files));
      }

      var singleFileDownloadModels = files.Select(source => new SingleFileDownloadModel
      {
        AttachmentId = source.FileId,
        FileName = source.FileName
      });

      return _attachment.GetAttachments(singleFileDownloadModels);
    }

    /// <summary>
    /// Checks the ticket id and status, then returns the provider's task without awaiting it;
    /// deviceIds is not checked.
    /// </summary>
    public Task<int> UpdateTicketDeviceSyncStatus(int ticketId, IEnumerable<int> deviceIds, SyncStatus syncStatus)
    {
      if (ticketId <= 0)
      {
        throw new ArgumentException(nameof(ticketId));
      }

      if (!Enum.IsDefined(typeof(SyncStatus), syncStatus))
      {
        throw new ArgumentException(nameof(syncStatus));
      }

      return _devices.UpdateTicketDeviceSyncStatus(ticketId, deviceIds, syncStatus);
    }

    private void NotifyMessageForDeviceAssociation(Guid userId, string ticketId, string deviceId)
    {
      // Each notification creates its own queue and flushes it right after one publish, so
      // associating three devices gives three queues and three flushes.
      var messengerQueue = _messenger.CreateQueue();
      // The ticket id is the element id, and the device and ticket pair travels as NewValue.
      var messageModel = new OperationMessageContent<object>
      {
        Operation = ResourceOperation.Create,
        ElementId = ticketId,
        ElementType = Resource,
        ElementSource = "ticket",
        UserId = userId,
        NewValue = new DeviceAssociationModel(deviceId, ticketId)
      };
      messengerQueue.Publish("Ticket.Association.Device.Created", messageModel);
      messengerQueue.Flush();
    }

    private void NotifyMessageForDeviceDissociation(Guid userId, string ticketId, string deviceId)
    {
      // Same shape as the association message, but with the Delete operation and the Deleted
      // routing key.
      var messengerQueue = _messenger.CreateQueue();
      var messageModel = new OperationMessageContent<object>
      {
        Operation = ResourceOperation.Delete,
        ElementId = ticketId,
        ElementType = Resource,
        ElementSource = "ticket",
        UserId = userId,
        NewValue = new DeviceAssociationModel(deviceId, ticketId)
      };
      messengerQueue.Publish("Ticket.Association.Device.Deleted", messageModel);
      messengerQueue.Flush();
    }

    private async Task<DeviceModel?> GetDeviceForSnapshotActivity(string mcDeviceId, int ticketId,
      ClaimsIdentity identity)
    {
      if (string.IsNullOrWhiteSpace(mcDeviceId))
      {
        throw new ArgumentException("DeviceId cannot be null or empty.");
      }

      var associatedDevices = await GetAssociatedDevices(ticketId);
      // The association check compares McDeviceId without regard to case, so "ABC1" matches a
      // stored "abc1".
      if (!associatedDevices.Any(d => string.Equals(d.McDeviceId, mcDeviceId, StringComparison.OrdinalIgnoreCase)))
      {
        throw new ArgumentException("Invalid deviceId for Snapshot Activity.");
      }

      // A null device throws here, so the caller never receives null from this method despite the
      // nullable return type.
      var device = await GetDevice(mcDeviceId, identity);
      if (device is null)
      {
        throw new ArgumentException("Device not found.");
      }

      return device;
    }

    private async Task<DeviceModel?> GetDevice(string deviceId, ClaimsIdentity identity)
    {
      // A new device client with a Device-scoped token is made on every call; nothing is cached
      // between calls.
      var deviceService = _clientFactory.CreateServiceClient<IDeviceService>();
      deviceService.Connection.ApplyToken(_tokenGenerator.GenerateHelpDeskToken(identity,
        new Claim("Service", "Device")));
      return await deviceService.GetDevice(deviceId);
    }

    /// <summary>
    /// The result is keyed by each activity's ReferenceId, so a later activity with the same
    /// ReferenceId replaces an earlier one. Activities that yield no stream are left out, and the
    /// streams are handed to the caller, which must dispose them.
    /// </summary>
    public Dictionary<Guid, Attachment> GetActivityAttachments(IReadOnlyCollection<ActivityEntity> activities, bool includeSha256 = false)
    {
      ArgumentNullException.ThrowIfNull(activities);
      var result = new Dictionary<Guid, Attachment>();
      foreach (var activity in activities)
      {
        // A file activity gives its one file; a device capture gives its files zipped together.
        var (fileName, stream) = activity.Details switch
        {
          FileActivityDetails file => (file.FileName, GetFileStream(file.FileId)),
          DeviceCaptureActivityDetails capture when !capture.Files.IsNullOrEmpty() =>
            (capture.ZipFileName ?? string.Format(CultureInfo.InvariantCulture, "activity-{0}.zip", activity.ActivityId), GetZipTicketAttachments(capture.Files)),
          _ => (null, null)
        };
        if (stream is null)
        {
          continue;
        }

        // For example, "report.pdf" with hash h becomes "report_h.pdf"; a zipped capture keeps its
        // .zip extension in the same way.
        if (includeSha256)
        {
          // The content hash goes into the name, so the same file is recognised wherever it lands.
          fileName = string.Format(CultureInfo.InvariantCulture, "{0}_{1}{2}", Path.GetFileNameWithoutExtension(fileName), HashExistingFile(stream), Path.GetExtension(fileName));
        }

        result[activity.ReferenceId] = new Attachment { FileName = fileName, FileStream = stream };
      }

      return result;
    }

    /// <summary>
    /// The hash covers the stream from its current position to the end, and the position is then
    /// reset to 0 so the content can be read again. A stream that cannot seek throws
    /// NotSupportedException at the reset.
    /// </summary>
    private static string HashExistingFile(Stream stream)
    {
      using var sha256 = SHA256.Create();
      // The 32-byte digest becomes 64 lowercase hexadecimal characters.
      var hash = Convert.ToHexString(sha256.ComputeHash(stream)).ToLowerInvariant();
      stream.Position = 0;
      return hash;
    }
  }
}
