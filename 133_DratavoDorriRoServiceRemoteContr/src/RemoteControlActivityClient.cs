/*
 * Records a remote control session as activities on a ticket: a start and an end activity, device
 * capture activities, and the file uploads attached to them, plus download links and a permission
 * check. Before its calls on the ticket, activity, attachment and device clients, each method
 * applies a helpdesk token derived from the client context's OAuth token. Activities go to the
 * workbench service when the client context has an external ticket id, otherwise to the ticket
 * service, using "-1" when no ticket id is set. The start activity's id is kept in ActivityId:
 * ending a session needs it, and a later non-empty TicketId makes a property-change handler repost
 * the start activity to that ticket. Most failures are logged and returned as null, empty or false
 * results, while failed session logging or re-parenting closes the RC session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using log4net;
using Dratavo.Comm;
using Dratavo.RemoteControl.Server;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.ExternalIncident;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.Client;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Contracts.Attachment;
using Dratavo.DorriRo.Service.Contracts.Device;
using System.Security.Claims;
using Dratavo.DorriRo.Service.Contracts.Ticket.Extensions;

namespace Dratavo.DorriRo.Service.RemoteControl
{
    /// <summary>
    /// Wraps one RemoteControlSession; the client context is looked up once by channel id, and
    /// later calls read the OAuth token, ticket ids and attachment permission from it.
    /// </summary>
    internal class RemoteControlActivityClient
    {
        #region Fields

        private static readonly ILog Log = LogManager.GetLogger(typeof(RemoteControlActivityClient));

        #endregion

        /// <summary>
        /// Service arguments left null are replaced by REST clients built from the "restApis"
        /// configuration section, and both activity clients use the same "activitiesRestApi" entry.
        /// Services that are passed in are cast to the concrete client types, so callers must pass
        /// those types.
        /// </summary>
        public RemoteControlActivityClient(RemoteControlSession rcSession, ITokenGenerator tokenGenerator,
            IWorkbenchService workbenchService,
            ITicketService ticketSvc = null,
            IActivityService activitySvc = null,
            IAttachmentActivityService attachmentActivitySvc = null,
            IDeviceService deviceSvc = null)
        {
            ActivitySvc = (ActivityServiceClient)activitySvc ?? new ActivityServiceClient(GetRestApiConfig("activitiesRestApi"));
            AttachmentActivitySvc = (ActivityServiceClient) attachmentActivitySvc ?? new ActivityServiceClient(GetRestApiConfig("activitiesRestApi"));
            TicketSvc = (TicketServiceClient)ticketSvc ?? new TicketServiceClient(GetRestApiConfig("ticketsRestApi"));
            DeviceSvc = (DeviceServiceClient)deviceSvc ?? new DeviceServiceClient(GetRestApiConfig("deviceRestApi"));
            WorkbenchService = workbenchService;
            TokenGenerator = tokenGenerator;
            // rcSession is the only required argument; the client context taken from its Session
            // may be null, which CreateRemoteControlActivity checks before doing anything else.
            RCSession = rcSession ?? throw new ArgumentNullException("rcSession");
            ClientContext = RCSession.Session.GetClientContext(RCSession.ChannelId);

            // The handler is only attached when a context exists, so without one a later TicketId
            // change never re-parents the start activity.
            if (ClientContext != null)
            {
                ClientContext.PropertyChanged += OnClientContextPropertyChanged;
            }
        }

        #region Properties

        private RemoteControlSession RCSession { get; set; }

        private ClientContext ClientContext { get; set; }

        /// <summary>
        /// Id of the start activity, set only after CreateRemoteControlActivity(true) succeeds or
        /// by GetStandaloneRCActivityId; the end activity and the TicketId handler both depend on
        /// it.
        /// </summary>
        private int? ActivityId { get; set; }

        private IActivityService ActivitySvc { get; set; }

        private IAttachmentActivityService AttachmentActivitySvc { get; set; }

        /// <summary>
        /// Declared as the activities interface, though the default is a TicketServiceClient;
        /// HasAddAttachmentPermission casts it to ITicketService to fetch a ticket.
        /// </summary>
        private ITicketActivitiesService TicketSvc { get; set; }

        private IWorkbenchService WorkbenchService { get; init; }

        private IDeviceService DeviceSvc { get; set; }

        private ITokenGenerator TokenGenerator { get; set; }

        #endregion
        #region Public methods

        /// <summary>
        /// Creates a new activity log for this RC session and uploads it
        /// </summary>
        /// <param name="isStart">Indicates whether this is the start activity (true) or end activity (false)</param>
        /// <returns>Returns the uploaded activity log</returns>
        public async Task<RemoteControlActivityModel>  CreateRemoteControlActivity(bool isStart)
        {
            // Without a client context nothing can be logged: a missing context at start closes
            // the session, while at end the call just returns null.
            if (ClientContext == null)
            {
                if (isStart)
                {
                    Log.Error("Can't log RC activity: no client context for session");
                    RCSession.Close();
                }

                return null;
            }

            try
            {
                var activityModel = BuildRemoteControlActivityModel(isStart);

                // A null model only occurs for an end call before any start has stored ActivityId;
                // the throw lands in the general catch, which closes the session.
                if (activityModel == null)
                {
                    throw new InvalidOperationException("Failed to build activity model");
                }

                TicketSvc.Connection.ApplyToken(GetHelpdeskToken(ClientContext.OAuthToken));

                // When the permission check fails, both ticket ids are cleared, so the activity
                // goes to the ticket service under "-1". The TicketId handler ignores empty
                // values, so clearing the id here does not start a re-parent.
                ClientContext.CanAddAttachment = await HasAddAttachmentPermission(ClientContext.TicketId);

                if (!ClientContext.CanAddAttachment)
                {
                    ClientContext.ExternalTicketId = null;
                    ClientContext.TicketId = null;
                }

                var identity = TokenGenerator.GetIdentityFromToken(ClientContext.OAuthToken);

                // An external ticket id must parse as a GUID, otherwise the FormatException
                // reaches the general catch and closes the session. Example: TicketId "" and no
                // external id posts to ticket "-1".
                ActivityModel createActivity = ClientContext.ExternalTicketId is not null ? 
                    await WorkbenchService.CreateActivity(identity, Guid.Parse(ClientContext.ExternalTicketId), activityModel) : 
                    await TicketSvc.CreateActivity(string.IsNullOrEmpty(ClientContext.TicketId) ?  "-1" : ClientContext.TicketId, activityModel, true, GetAssumeDeviceId(identity));
                
                // Only the start call records the id; an end call leaves ActivityId unchanged, so
                // a later TicketId change still targets the same start activity.
                if (isStart && createActivity?.ActivityId != null)
                {
                    ActivityId = createActivity.ActivityId;
                }

                // The as cast yields null when the service returns a different activity type.
                return createActivity as RemoteControlActivityModel;
               
            }
            catch (RestRequestException e)
            {
                // Forbidden is treated as missing rights: it is logged as a warning and the
                // session stays open, unlike the other failures in this method.
                if (e.StatusCode == HttpStatusCode.Forbidden)
                {
                    Log.Warn("Not allowed to create activity", e);
                    return null;
                }

                RCSession.Close();
                Log.Error("Failed to log RC activity - terminating session.", e);
                return null;
            }
            catch (Exception e)
            {
                RCSession.Close();
                Log.Error("Failed to log RC activity - terminating session.", e);
                return null;
            }
        }

        /// <summary>
        /// Creates new DeviceCaptureActivityModel object
        /// </summary>
        /// <param name="activityTypes">The type of the activity. (eg. device capture, remote control, view smart card)</param>
        /// <returns>Returns the uploaded DeviceCaptureActivityModel</returns>
        public async Task<DeviceCaptureActivityModel> CreateDeviceCaptureActivity(DeviceCaptureActivityTypes activityTypes, string captureDescription)
        {
            Log.TraceBegin();

            try
            {
                Log.Info("Start Creating DeviceCaptureActivity");

                // ValraNixDeviceId is used when non-empty; for example, ValraNixDeviceId "" and
                // DeviceId "d1" gives "d1".
                var deviceId = string.IsNullOrEmpty(RCSession.Session.ValraNixDeviceId) ? RCSession.Session.DeviceId : RCSession.Session.ValraNixDeviceId;
                //We can not assume that device is available. For example for RC only device enrollment, device might be only registered during RC session in MC.
                //In this case we should fallback to display name from the client context.
                var deviceName = string.Empty;
                // When deviceId is empty this stays a blank model, so Family and McConnectionId
                // come from it and DeviceName stays empty.
                DeviceModel device = new DeviceModel();

                // ClientContext is not null-checked here; a null context raises an exception that
                // the general catch turns into a null result.
                var identity = TokenGenerator.GetIdentityFromToken(ClientContext.OAuthToken);
                var assumeRoleDeviceId = GetAssumeDeviceId(identity);

                if (!string.IsNullOrEmpty(deviceId))
                {
                    DeviceSvc.Connection.ApplyToken(GetHelpdeskToken(ClientContext.OAuthToken));
                    // In this branch the last argument is true exactly when the identity carries
                    // the AssumeRole=RC claim, because GetAssumeDeviceId then returns this same
                    // non-empty id.
                    device = await DeviceSvc.GetDevice(deviceId, true, !assumeRoleDeviceId.IsNullOrEmpty());
                    // DisplayName is used only when the device record has no name.
                    deviceName = device.DeviceName ?? ClientContext?.DisplayName;
                }

                var activityModel = new DeviceCaptureActivityModel
                {
                    DeviceId = deviceId,
                    DeviceFamily = device.Family,
                    DeviceName = deviceName,
                    Status = DeviceCaptureActivityStatus.Pending,
                    CaptureTypes = activityTypes,
                    McConnectionId = device.McConnectionId,
                    CaptureDescription = captureDescription
                };

                TicketSvc.Connection.ApplyToken(GetHelpdeskToken(ClientContext.OAuthToken));

                // Both branches cast with as, so a result of another type becomes null; the log
                // line below then throws and the general catch returns null, the same outcome as a
                // result without ActivityId.
                var createActivity = ClientContext.ExternalTicketId is not null? 
                    await WorkbenchService.CreateActivity(identity, Guid.Parse(ClientContext.ExternalTicketId), activityModel) as DeviceCaptureActivityModel:
                    await TicketSvc.CreateActivity(string.IsNullOrWhiteSpace(ClientContext.TicketId) ? "-1" : ClientContext.TicketId, activityModel, true, assumeRoleDeviceId) as DeviceCaptureActivityModel;

                activityModel = createActivity;
                Log.InfoFormat("DeviceCaptureActivity created with Id {0}", activityModel.ActivityId.Value);
                Log.TraceEnd();
                
                return activityModel;
            }
            catch (RestRequestException e)
            {
                if (e.StatusCode == HttpStatusCode.Forbidden)
                {
                    Log.Warn("Not allowed to create Device Capture Activity", e);
                    return null;
                }

                Log.Error("Failed to create Device Capture Activity.", e);
                return null;
            }
            catch (Exception e)
            {
                Log.Error("Failed to attach create Device Capture Activity.", e);
                return null;
            }
        }

        /// <summary>
        /// Attaches each agent file to one device capture activity and reports the outcome in a
        /// ResultModel instead of throwing. A capture activity without an id is first created as a
        /// ViewSmartCard capture, and that call is waited on synchronously.
        /// </summary>
        public async Task<ResultModel> CreateAndAttachDeviceLogActivity(IList<AttachmentUploadModel> agentFiles, DeviceCaptureActivityModel deviceCaptureActivity)
        {
            Log.TraceBegin();
            // result.Reasons points to this same list, so messages added later appear in the
            // returned result.
            var reason = new List<string>();
            var result = new ResultModel { Success = true, Reasons = reason };

            try
            {
                TicketSvc.Connection.ApplyToken(GetHelpdeskToken(ClientContext.OAuthToken));

                if (!deviceCaptureActivity.ActivityId.HasValue)
                {
                    // If creation fails this returns null, the status assignment below then
                    // throws, and the general catch reports a failed result.
                    deviceCaptureActivity = CreateDeviceCaptureActivity(DeviceCaptureActivityTypes.ViewSmartCard, null).Result;
                }
               
                // Change device capture activity status
                deviceCaptureActivity.Status = DeviceCaptureActivityStatus.InProgress;

                // Attach the RC files
                foreach (AttachmentUploadModel agentFile in agentFiles)
                {
                    try
                    {
                        // Only the last file asks for an email notification; with three files,
                        // indexes 0 and 1 pass false and index 2 passes true.
                        var emailNotification = agentFiles.IndexOf(agentFile) == (agentFiles.Count - 1);
                        await CreateAttachmentActivity(agentFile.FileName, agentFile.GetFileData(), deviceCaptureActivity, emailNotification);
                    }
                    catch (RestRequestException exception)
                    {
                        // A failed file marks the whole result as failed, but the loop continues
                        // with the remaining files.
                        result.Success = false;
                        reason.Add($"Failed to attach {agentFile.FileName} for activity {deviceCaptureActivity.ActivityId}. Reason - {exception.Message}.");
                    }
                }

                Log.InfoFormat("Finish attaching attachments to device capture activity {0} for device {1}.", deviceCaptureActivity.ActivityId.Value, deviceCaptureActivity.DeviceName);

                // Change device capture activity status
                deviceCaptureActivity.Status = result.Success ? DeviceCaptureActivityStatus.Complete : DeviceCaptureActivityStatus.Failed;

                Log.TraceEnd();

                return result;
            }
            catch (RestRequestException e)
            {
                // This REST failure path marks the result failed without adding a reason, whereas
                // the general catch below also records the exception text.
                result.Success = false;
                
                if (e.StatusCode == HttpStatusCode.Forbidden)
                {
                    Log.Warn("Not allowed to attach Adb Log attachment. ", e);
                }
                else
                {
                    Log.Error("Failed to attach RC Adb Log attachment. ", e);
                }
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                Log.Error("Failed to attach RC Adb Log attachment. ", ex);
                reason.Add($"Failed to attach RC Adb Log attachment. {ex}");
                return result;
            }
        }

        /// <summary>
        /// Creates a new attachment activity log for this RC session and uploads it
        /// </summary>
        /// <param name="attachmentName">the file name of the attachment being uploaded</param>
        /// <param name="attachmentData">the data of the attachment being uploaded</param>
        /// <param name="deviceCaptureActivity">the device capture activity containing the information regarding the device log</param>
        /// <returns>Returns the uploaded activity log</returns>
        public async Task<AttachmentActivityModel> CreateAttachmentActivity(string attachmentName, byte[] attachmentData,
            DeviceCaptureActivityModel deviceCaptureActivity, bool emailNotification)
        {
            try
            {
                // Uploads the file through the ticket service, writes the stored file's id, name
                // and size as JSON into the capture activity's FileData, then posts that activity
                // so the ticket lists the file.
                var attachment = new AttachmentModel { FileName = attachmentName, FileSize = attachmentData.Length };

                TicketSvc.Connection.ApplyToken(GetHelpdeskToken(ClientContext.OAuthToken));
                var identity = TokenGenerator.GetIdentityFromToken(ClientContext.OAuthToken);
                var assumeRoleDeviceId = GetAssumeDeviceId(identity);

                // Without a ticket id the file is stored under "-1" with the assume-role device
                // id; with a ticket id the upload passes the device name when known and no
                // assume-role device id.
                if (string.IsNullOrEmpty(ClientContext.TicketId))
                {
                    attachment = await TicketSvc.UploadAttachment("-1", attachment, attachmentData, deviceCaptureActivity.ActivityId, null, assumeRoleDeviceId);
                }
                else
                {
                    // Status is InProgress during the upload and Complete once it returns; the
                    // no-ticket branch leaves Status as the caller set it.
                    deviceCaptureActivity.Status = DeviceCaptureActivityStatus.InProgress;

                    // A device name will not be available for device enrollment scenario
                    attachment = string.IsNullOrEmpty(deviceCaptureActivity.DeviceName) ? await TicketSvc.UploadAttachment(ClientContext.TicketId, attachment, attachmentData, deviceCaptureActivity.ActivityId)
                                                                                    : await TicketSvc.UploadAttachment(ClientContext.TicketId, attachment, attachmentData, deviceCaptureActivity.ActivityId, deviceCaptureActivity.DeviceName, assumeDeviceId: null);

                    deviceCaptureActivity.Status = DeviceCaptureActivityStatus.Complete;
                }
                deviceCaptureActivity.FileSize = attachmentData.Length;

                // Size and id come from the upload response rather than from attachmentData; a
                // response without FileSize makes .Value throw, which the general catch turns into
                // null.
                var deviceCaptureFile = new DeviceCaptureActivityFileModel
                {
                    FileId = attachment.AttachmentId,
                    FileName = attachment.FileName,
                    FileSize = (int)attachment.FileSize.Value
                };
                deviceCaptureActivity.FileData = JsonConvert.SerializeObject(deviceCaptureFile);

                TicketSvc.Connection.ApplyToken(GetHelpdeskToken(ClientContext.OAuthToken));

                if (ClientContext.ExternalTicketId is not null)
                {
                    // Posting the capture activity again stores the new FileData; the result
                    // replaces the local reference and can be null after the as cast.
                    deviceCaptureActivity = await WorkbenchService.CreateActivity(identity, Guid.Parse(ClientContext.ExternalTicketId), deviceCaptureActivity) as DeviceCaptureActivityModel;
                }
                else
                {
                    deviceCaptureActivity = await TicketSvc.CreateActivity(string.IsNullOrWhiteSpace(ClientContext.TicketId) ? "-1" : ClientContext.TicketId, deviceCaptureActivity, emailNotification, assumeRoleDeviceId) as DeviceCaptureActivityModel;
                }
                // The returned model wraps the posted activity and adds the file id and name,
                // which CreateDownload needs later.
                return new AttachmentActivityModel(deviceCaptureActivity) {
                    FileId = attachment.AttachmentId,
                    FileName = attachment.FileName
                };
            }
            catch (RestRequestException e)
            {
                if (e.StatusCode == HttpStatusCode.Forbidden)
                {
                    Log.Warn("Not allowed to attach attachment", e);
                    return null;
                }

                Log.Error("Failed to attach RC attachment - terminating session.", e);
                return null;
            }
            catch (Exception e)
            {
                Log.Error("Failed to attach RC attachment - terminating session.", e);
                return null;
            }
        }

        /// <summary>
        /// Creates new download uri (SAS uri) in the attachment service and returns it back
        /// </summary>
        /// <param name="attachmentActivityId">Attachment activity id</param>
        /// <param name="fileId">Attachment guid (in the storage)</param>
        /// <param name="fileName">Attachment file name</param>
        /// <returns>Returns the new download uri</returns>
        public async Task<string> CreateDownload(int attachmentActivityId, string fileId, string fileName)
        {
            // Zero is rejected as an activity id. Callers get an empty string for this case and
            // for every failure below, so an empty result means no download uri.
            if (attachmentActivityId == 0)
            {
                Log.Error("Failed to create RC attachment - invalid parameters");
                return string.Empty;
            }

            try
            {
                var attachment = new AttachmentActivityModel()
                {
                    FileId = fileId,
                    FileName = fileName
                };

                // Uses the same device id preference as elsewhere: ValraNixDeviceId when
                // non-empty, otherwise DeviceId.
                string deviceId = string.IsNullOrEmpty(RCSession.Session.ValraNixDeviceId) ? RCSession.Session.DeviceId : RCSession.Session.ValraNixDeviceId;
                AttachmentActivitySvc.Connection.ApplyToken(GetHelpdeskToken(ClientContext.OAuthToken));
                // Assume-role is detected by the claim AssumeRole with value RC on the identity
                // from the client's token.
                var isAssumeRole = TokenGenerator.GetIdentityFromToken(ClientContext.OAuthToken).HasClaim("AssumeRole", "RC");

                return await AttachmentActivitySvc.CreateDownload(attachmentActivityId, attachment, true, deviceId, isAssumeRole);
            }
            catch (RestRequestException e)
            {
                if (e.StatusCode == HttpStatusCode.Forbidden)
                {
                    Log.Warn("Not allowed to create download", e);
                    return string.Empty;
                }

                Log.Error("Failed to create download uri - terminating session.", e);
                return string.Empty;
            }
            catch (Exception e)
            {
                Log.Error("Failed to create download uri - terminating session.", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Internal tickets need AddAttachment or EiCreateEditActivity access, while external ones
        /// are checked with the workbench for EiCreateEditActivity. A missing ticket or any
        /// exception yields false.
        /// </summary>
        public async Task<bool> HasAddAttachmentPermission(string ticketId)
        {
            try
            {
                // The external id decides the route; ticketId is only used for the internal lookup
                // and in the log message.
                if (ClientContext.ExternalTicketId is null)
                {
                    TicketSvc.Connection.ApplyToken(GetHelpdeskToken(ClientContext.OAuthToken));
                    ExtendedTicketModel ticket = await ((ITicketService)TicketSvc).GetTicket(ticketId);

                    if (ticket is not null)
                    {
                        return ticket.HasAccess(TicketActions.AddAttachment) || ticket.HasAccess(TicketActions.EiCreateEditActivity);
                    }
                }
                else
                {
                    var identity = TokenGenerator.GetIdentityFromToken(ClientContext.OAuthToken);
                    return await WorkbenchService.HasAccess(identity, Guid.Parse(ClientContext.ExternalTicketId), TicketActions.EiCreateEditActivity);
                }
            }
            catch(Exception ex)
            {
                Log.ErrorFormat("Failed to fetch permission for ticket {0}. {1}", ticketId, ex);
                return false;
            }

            return false;
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Reads one named entry from the "restApis" configuration section; if the section is
        /// absent, the call on its null result throws.
        /// </summary>
        private static IRestApiConfig GetRestApiConfig(string restApiName)
        {
            return ((RestApiConfigCollection)ConfigurationManager.GetSection("restApis")).GetConfig(restApiName);
        }

        /// <summary>
        /// Exchanges the client's OAuth token for a helpdesk token for the same identity, adding
        /// Service claims for Activity and Attachment; methods apply it to a client just before
        /// calling that client.
        /// </summary>
        private string GetHelpdeskToken(string token)
        {
            var identity = TokenGenerator.GetIdentityFromToken(token);
            var claims = new List<Claim>
            {
                new Claim("Service", "Activity"),
                new Claim("Service", "Attachment")
            };
            return TokenGenerator.GenerateHelpDeskToken(identity, claims.ToArray());
        }

        /// <summary>
        /// Re-parents the start activity when TicketId becomes non-empty after a start activity
        /// exists. Because it is async void, it catches every exception itself, and any failure
        /// closes the RC session.
        /// </summary>
        private async void OnClientContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(ClientContext.TicketId) && !string.IsNullOrEmpty(ClientContext.TicketId) && ActivityId != null)
                {
                    Log.InfoFormat("Updating ticket ID for RC session: {0}", ClientContext.TicketId);

                    // Built with isStart true, the model carries the stored ActivityId and no
                    // TerminationDate, so it describes the start activity.
                    var currentActivityModel = BuildRemoteControlActivityModel(true);

                    ActivitySvc.Connection.ApplyToken(GetHelpdeskToken(ClientContext.OAuthToken));
                    var initalActivityModel = await ActivitySvc.GetActivity(currentActivityModel.ActivityId.Value);

                    // The cast throws if the stored activity is not a remote control activity, and
                    // the catch then closes the session.
                    var rcActivityModel = (RemoteControlActivityModel)initalActivityModel;

                    // The fetched activity must carry the stored id before anything is deleted.
                    if (rcActivityModel.ActivityId != ActivityId)
                    {
                        throw new InvalidOperationException("Validation failed after attemping to re-parent RC session log to ticket.");
                    }

                    //If we can successfully attach RC session to ticket, then remove the duplicated activities.
                    if (rcActivityModel.ChildActivities != null)
                    {
                        foreach (var attachmentActivity in rcActivityModel.ChildActivities)
                        {
                            // Only attachment children are deleted; a failed deletion is logged
                            // and the loop moves on.
                            if (attachmentActivity.ActivityType == ActivityTypes.Attachment)
                            {
                                try
                                {
                                    await ActivitySvc.DeleteActivity(attachmentActivity.ActivityId.Value);
                                }
                                catch (Exception ex)
                                {
                                    Log.Warn("Failed to delete activity " + attachmentActivity.ActivityId.Value, ex);
                                }
                            }
                        }
                    }

                    TicketSvc.Connection.ApplyToken(GetHelpdeskToken(ClientContext.OAuthToken));
                    var identity = TokenGenerator.GetIdentityFromToken(ClientContext.OAuthToken);

                    // Posting the start model to the new ticket or incident completes the
                    // re-parent; no "-1" fallback is needed because TicketId was checked to be
                    // non-empty.
                    if (ClientContext.ExternalTicketId is not null)
                    {
                        await WorkbenchService.CreateActivity(identity, Guid.Parse(ClientContext.ExternalTicketId), currentActivityModel);
                    }
                    else
                    {
                        await TicketSvc.CreateActivity(ClientContext.TicketId, currentActivityModel, true, GetAssumeDeviceId(identity));
                    }          
                }
            }
            catch (Exception ex)
            {
                RCSession.Close();
                Log.Error("Failed to re-parent RC activity with ticket: " + ClientContext.TicketId, ex);
            }
        }

        /// <summary>
        /// Builds the activity for a start or end call. Example: an end call after a start that
        /// stored id 42 yields ActivityId 42 with TerminationDate set to the current UTC time,
        /// while an end call with no stored id yields null.
        /// </summary>
        private ActivityModel BuildRemoteControlActivityModel(bool isStart)
        {
            // If Logging end session, ensure that ActivityID has been initialized (which requires start session to have been performed).
            if (!isStart && !ActivityId.HasValue)
            {
                Log.Warn("Can't log end session because activityId is null");
                return null;
            }

            var activityModel = new RemoteControlActivityModel
            {
                DeviceId = RCSession.Session.ValraNixDeviceId.IsNullOrEmpty() ? RCSession.Session.DeviceId : RCSession.Session.ValraNixDeviceId
            };

            if (ActivityId.HasValue)
            {
                // Assign an ID if one is available.
                activityModel.ActivityId = ActivityId;
            }

            if (!isStart)
            {
                // Set TerminationDate if the session has ended.
                activityModel.TerminationDate = DateTime.Now.ToUniversalTime();
            }

            return activityModel;
        }

        /// <summary>
        /// Returns the cached ActivityId, or fetches the standalone RC activity and caches its id
        /// so later calls skip the request.
        /// </summary>
        private async Task<int?> GetStandaloneRCActivityId()
        {
            if (ActivityId == null)
            {
                ActivitySvc.Connection.ApplyToken(GetHelpdeskToken(ClientContext.OAuthToken));
                var activity = await ActivitySvc.GetStandaloneRCActivity();
                ActivityId = activity.ActivityId;
            }

            return ActivityId;
        }

        /// <summary>
        /// Returns a device id only for identities with the AssumeRole=RC claim, otherwise null;
        /// callers pass the result to the ticket service, and CreateDeviceCaptureActivity uses
        /// whether it is empty to set its device lookup flag.
        /// </summary>
        private string GetAssumeDeviceId(ClaimsIdentity identity)
        {
            if (!identity.HasClaim("AssumeRole", "RC"))
            {
                return null;
            }

            return string.IsNullOrEmpty(RCSession.Session.ValraNixDeviceId) ? RCSession.Session.DeviceId : RCSession.Session.ValraNixDeviceId;
        }
        #endregion
    }
}
