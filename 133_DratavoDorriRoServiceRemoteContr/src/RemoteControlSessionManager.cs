/*
 * Keeps one activity client per pair of device session and channel and turns session events from
 * the remote-control server into activity records through it. SessionConnected creates an entry
 * with a live count of 1. StartVideoRecording and CreateDeviceCaptureActivity raise the count of
 * an existing entry. SessionTerminated, CreateAttachmentActivity and
 * CreateAndAttachDeviceLogActivity lower it and remove the entry once it drops from 1. All count
 * changes and the duplicate check run under one lock, while the activity calls run outside it. The
 * class also deletes temporary standalone video files older than the configured expiry.
 */
namespace Dratavo.DorriRo.Service.RemoteControl
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using log4net;
    using Dratavo.RemoteControl.Server.Interfaces;
    using Dratavo.DorriRo.ExternalIncident;
    using Dratavo.DorriRo.Framework.Core;
    using Dratavo.DorriRo.Framework.Core.Configuration;
    using Dratavo.DorriRo.Framework.Security.Clients;
    using Dratavo.DorriRo.Service.Contracts.Activity;
    using Dratavo.DorriRo.Service.Contracts.Attachment;
    using Dratavo.DorriRo.Service.Contracts.RemoteControl;
    using Dratavo.DorriRo.Service.RemoteControl.Database.Interface;
    using ResultModel = Dratavo.DorriRo.Framework.Client.Models.ResultModel;
    using Dratavo.DorriRo.Framework.Client.Providers;

    internal class RemoteControlSessionManager : ISessionListener
    {
        /// <summary>
        /// Logs under the RemoteControlService logger name rather than this class's.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(RemoteControlService));
        /// <summary>
        /// Keyed by RemoteControlSession value equality, so a key built fresh in any method finds
        /// the entry made at connect time.
        /// </summary>
        private readonly ConcurrentDictionary<RemoteControlSession, ActiveSession> _activeSessionByRcSession = new ConcurrentDictionary<RemoteControlSession, ActiveSession>();
        /// <summary>
        /// Makes the check-then-add and the read-modify-write of LiveSessionCount atomic across
        /// concurrent events.
        /// </summary>
        private readonly object _lock = new object();

        public RemoteControlSessionManager(ISessionManager sessionManager, IActivityService activityService, ITokenGenerator tokenGenerator, VideoRecordingConfig videoConfig, IWorkbenchService workbenchService)
        {
            SessionManager = sessionManager;
            ActivityService = activityService;
            TokenGenerator = tokenGenerator;
            VideoConfig = videoConfig;
            WorkbenchService = workbenchService;
        }

        /// <summary>
        /// Exposed so RemoteControlService can push configuration settings to the underlying
        /// session manager.
        /// </summary>
        public ISessionManager SessionManager { get; private set; }

        private IActivityService ActivityService { get; set; }

        private ITokenGenerator TokenGenerator { get; set; }

        private VideoRecordingConfig VideoConfig { get; set; }

        private IWorkbenchService WorkbenchService { get; set; }

        private IReadOnlyHostProvider ReadOnlyHostProvider { get; set; }

        private IRcSessionDataProvider RcSessionDataProvider { get; set; }

        public void Start()
        {
            // No session events reach this manager until Start has registered it as a listener.
            SessionManager.AddSessionListener(this);
        }

        #region ISessionListener Implementation

        /// <summary>
        /// Called from ValraNix when a session is connected
        /// Logs activity to MC and injects a RemoteControlActivityClient into SessionManager for use during the session
        /// </summary>
        public async Task SessionConnected(ISession session, int channelId)
        {
            try
            {
                if (session == null)
                {
                    throw new ArgumentNullException(nameof(session));
                }

                RemoteControlSession deviceSession = new RemoteControlSession
                {
                    Session = session,
                    ChannelId = channelId
                };

                ActiveSession activeSession = null;
                lock (_lock)
                {
                    // A second connect for the same session and channel throws here; the catch
                    // below logs it and removes the channel.
                    if (_activeSessionByRcSession.TryGetValue(deviceSession, out activeSession))
                    {
                        throw new InvalidOperationException("Found an existing RC session with matching channel ID " + channelId);
                    }

                    activeSession = new ActiveSession
                    {
                        Client = new RemoteControlActivityClient(deviceSession, TokenGenerator, WorkbenchService),
                        LiveSessionCount = 1
                    };

                    _activeSessionByRcSession.TryAdd(deviceSession, activeSession);
                }

                // The activity call runs outside the lock, with true here and false in
                // SessionTerminated.
                await activeSession.Client.CreateRemoteControlActivity(true);
            }
            catch (Exception e)
            {
                _log.Error("Failed to log session start activity for new RC session with device ID: " + session.DeviceId, e);
                session.RemoveChannel(channelId);
            }
        }

        /// <summary>
        /// Called from ValraNix when a session is terminated
        /// Logs activity to MC & deletes the client
        /// </summary>
        public async Task SessionTerminated(ISession session, int channelId)
        {
            try
            {
                if (session == null)
                {
                    throw new ArgumentNullException(nameof(session));
                }

                RemoteControlSession deviceSession = new RemoteControlSession
                {
                    Session = session,
                    ChannelId = channelId
                };

                // RemoveSession returns the entry both when it only decrements a count above 1 and
                // when it removes a count of 1, so the end activity is logged in either case.
                ActiveSession activeSession = RemoveSession(deviceSession);

                if (activeSession != null)
                {
                    await activeSession.Client.CreateRemoteControlActivity(false);
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to log session end activity for RC session with device ID: " + session.DeviceId, e);
            }
        }

        public void StartVideoRecording(ISession session, int channelId)
        {
            RemoteControlSession deviceSession = new RemoteControlSession
            {
                Session = session,
                ChannelId = channelId
            };

            // Raises the count of an already connected pair so that the later attachment upload,
            // which calls RemoveSession, leaves the entry in place; an unknown pair is ignored.
            AddSession(deviceSession);
        }

        /// <summary>
        /// Used by ValraNix when a new download link is requested
        /// Logs the association with the video attachment activity
        /// </summary>
        public async Task<string> CreateDownload(ISession session, int channelId, int attachmentActivityId, string fileid, string filename)
        {
            string downloadUri = null;

            try
            {
                RemoteControlSession deviceSession = new RemoteControlSession
                {
                    Session = session,
                    ChannelId = channelId
                };

                ActiveSession activeSession = null;
                // A lock-free read, since no count changes here; the result stays null when the
                // pair is unknown or the call fails.
                _activeSessionByRcSession.TryGetValue(deviceSession, out activeSession);
                if (activeSession != null)
                {
                    downloadUri = await activeSession.Client.CreateDownload(attachmentActivityId, fileid, filename);
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to log attach video attachment activity for RC session with device ID: " + session.DeviceId, e);
            }

            return downloadUri;
        }

        /// <summary>
        /// Used by ValraNix when a diagnostic file is uploaded
        /// Logs an attachment with files as attachment to device capture activity
        /// </summary>
        public async Task<ResultModel> CreateAndAttachDeviceLogActivity(ISession session, int channelId, IList<AttachmentUploadModel> agentFiles, DeviceCaptureActivityModel deviceCaptureActivity)
        {
            // Starts as a failure with an empty reason list. An unknown pair returns it unchanged,
            // and an exception adds its message to the same list.
            List<string> reason = new List<string>();
            ResultModel result = new ResultModel()
            {
                Success = false,
                Reasons = reason
            };
            try
            {
                if (session == null)
                {
                    throw new ArgumentNullException(nameof(session));
                }

                RemoteControlSession deviceSession = new RemoteControlSession
                {
                    Session = session,
                    ChannelId = channelId
                };

                // Lowers the count that CreateDeviceCaptureActivity raised for this pair.
                ActiveSession activeSession = RemoveSession(deviceSession);

                if (activeSession != null)
                {
                    result = await activeSession.Client.CreateAndAttachDeviceLogActivity(agentFiles, deviceCaptureActivity);
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to attach Diagnostic Files for RC session with device ID: " + session.DeviceId, e);
                reason.Add(e.Message);
            }

            return result;
        }
        /// <summary>
        /// Used by ValraNix when a device capture activity is create
        /// </summary>
        public async Task<DeviceCaptureActivityModel> CreateDeviceCaptureActivity(ISession session, int channelId, DeviceCaptureActivityTypes deviceCaptureActivityTypes, string captureDescription)
        {
            DeviceCaptureActivityModel deviceCaptureActivity = null;
            try
            {
                if (session == null)
                {
                    throw new ArgumentNullException(nameof(session));
                }

                RemoteControlSession deviceSession = new RemoteControlSession
                {
                    Session = session,
                    ChannelId = channelId
                };

                // Raises the live count so the pair outlives the matching attachment or log
                // upload; returns null and creates nothing when the pair is not connected.
                ActiveSession activeSession = AddSession(deviceSession);

                if (activeSession != null)
                {
                    deviceCaptureActivity = await activeSession.Client.CreateDeviceCaptureActivity(deviceCaptureActivityTypes, captureDescription);
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to create device capture activity for RC session with device ID: " + session.DeviceId, e);
            }

            return deviceCaptureActivity;
        }

        /// <summary>
        /// Used by ValraNix to get add attachment permission
        /// </summary>
        public async Task<bool> HasAddAttachmentPermission(ISession session, int channelId, string ticketId)
        {
            try
            {
                RemoteControlSession deviceSession = new RemoteControlSession
                {
                    Session = session,
                    ChannelId = channelId
                };

                ActiveSession activeSession = null;
                lock (_lock)
                {
                    // Read under the lock; an unknown pair or any exception leads to false.
                    _activeSessionByRcSession.TryGetValue(deviceSession, out activeSession);
                }
                
                if (activeSession != null)
                {
                    return await activeSession.Client.HasAddAttachmentPermission(ticketId);
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to log attach video attachment activity for RC session with device ID: " + session.DeviceId, e);
            }

            return false;
        }

        /// <summary>
        /// Used by ValraNix when a video recording file is uploaded
        /// Logs an attachment with a video recording file & associates the activity with device capture activity
        /// </summary>
        public async Task<AttachmentActivityModel> CreateAttachmentActivity(ISession session, int channelId, string attachmentName, byte[] attachmentData, DeviceCaptureActivityModel deviceCaptureActivity)
        {
            AttachmentActivityModel attachmentActivityModel = null;
            try
            {
                if (session == null)
                {
                    throw new ArgumentNullException(nameof(session));
                }

                RemoteControlSession deviceSession = new RemoteControlSession
                {
                    Session = session,
                    ChannelId = channelId
                };

                // Lowers the count raised by StartVideoRecording or CreateDeviceCaptureActivity
                // before the attachment is recorded.
                ActiveSession activeSession = RemoveSession(deviceSession);
                
                if (activeSession != null)
                {
                    attachmentActivityModel = await activeSession.Client.CreateAttachmentActivity(attachmentName, attachmentData, deviceCaptureActivity, true);
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to log attach video attachment activity for RC session with device ID: " + session.DeviceId, e);
            }

            return attachmentActivityModel;
        }

        public void CleanupStandaloneRCAttachments()
        {
        }

        /// <summary>
        /// Called to cleanup recorded standalone rc temp video files (On confirmation from ValraNix that file is successfully transferred)
        /// </summary>
        public void CleanupStandaloneRCTempVideos()
        {
            _log.TraceBegin();
            // Environment variables in the configured path are expanded first; a missing directory
            // means nothing is deleted.
            string temporaryVideoDirectory = Environment.ExpandEnvironmentVariables(VideoConfig.TemporaryStorageDirectory);
            if (Directory.Exists(temporaryVideoDirectory))
            {
                try
                {
                    var standaloneRCVideoFiles = Directory.GetFiles(temporaryVideoDirectory);
                    if (!standaloneRCVideoFiles.IsNullOrEmpty())
                    {
                        foreach (var file in standaloneRCVideoFiles)
                        {
                            // Only files past the expiry age are deleted; newer files stay for a
                            // later run.
                            if (IsFileOlderThanConstraint(file))
                            {
                                _log.DebugFormat("Deleting file {0}", file);
                                File.Delete(file);
                            }
                        }
                    }
                    else
                    {
                        _log.DebugFormat("No files in {0}", temporaryVideoDirectory);
                    }
                }
                catch (Exception e)
                {
                    _log.ErrorFormat("Error deleting standalone RC video files from the temp folder {0}", e.Message);
                    // Rethrown after logging, so one file that cannot be deleted stops the run for
                    // the files after it.
                    throw;
                }
            }

            _log.TraceEnd();
        }
        

        private bool IsFileOlderThanConstraint(string file)
        {
            // Both times are in UTC. With an expiry of 7 days, a file created 8 days ago is
            // deleted, and one created exactly 7 days ago is not, because the comparison is
            // strict.
            DateTime creationTime = System.IO.File.GetCreationTimeUtc(file);
            TimeSpan expirationTimeSpan = TimeSpan.FromDays(VideoConfig.StandaloneVideoExpiryDays);
            return (DateTime.UtcNow - creationTime) > expirationTimeSpan;
        }

        private static bool IsActivityOlderThanConstraint(ActivityModel activity, TimeSpan expirationTimeSpan)
        {
            // True only for activities whose type is "attachment" in any letter case and whose UTC
            // creation date is older than the given span.
            return string.Equals(activity.ActivityType, "attachment", StringComparison.OrdinalIgnoreCase)
                && (DateTime.UtcNow - activity.CreationDate.ToUniversalTime() > expirationTimeSpan);
        }

        #endregion

        /// <summary>
        /// Never creates an entry; it returns null for an unknown pair and otherwise returns the
        /// entry with its count raised by one.
        /// </summary>
        private ActiveSession AddSession(RemoteControlSession deviceSession)
        {
            ActiveSession activeSession = null;
            lock (_lock)
            {
                if (_activeSessionByRcSession.TryGetValue(deviceSession, out activeSession))
                {
                    // Session already exist, increment acitvity count
                    activeSession.LiveSessionCount++;
                }                
            }
            return activeSession;
        }

        /// <summary>
        /// For example, connect sets the count to 1 and StartVideoRecording raises it to 2.
        /// CreateAttachmentActivity then lowers it to 1 and still returns the entry, and
        /// SessionTerminated removes it.
        /// </summary>
        private ActiveSession RemoveSession(RemoteControlSession deviceSession)
        {
            ActiveSession activeSession = null;

            lock (_lock)
            {
                if (_activeSessionByRcSession.TryGetValue(deviceSession, out activeSession))
                {
                    // A count below 1 returns null and leaves the entry in the dictionary.
                    if (activeSession.LiveSessionCount < 1)
                    {
                        return null;
                    }

                    if (activeSession.LiveSessionCount > 1)
                    {
                        // only decrement counter not remove
                        activeSession.LiveSessionCount--;
                    }
                    else if (activeSession.LiveSessionCount == 1)
                    {
                        _activeSessionByRcSession.TryRemove(deviceSession, out activeSession);
                    }                    
                }
            }

            return activeSession;
        }
    }

    /// <summary>
    /// Dictionary key for a pair of device session and channel; equality uses the session reference
    /// and the channel ID.
    /// </summary>
    internal class RemoteControlSession
    {
        public ISession Session { get; set; }
        public int ChannelId { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as RemoteControlSession;
            // ISession is an interface, so == compares references; two keys match only for the
            // same session object and the same channel.
            return (Session == other.Session) && (ChannelId == other.ChannelId);
        }

        public override int GetHashCode()
        {
            // Adds the session hash to the channel ID, so equal keys always give equal hashes.
            return Session.GetHashCode() + ChannelId;
        }

        public void Close()
        {
            // A key with no session does nothing; otherwise only this key's channel is removed
            // from the session.
            if (Session != null)
            {
                Session.RemoveChannel(ChannelId);
            }
        }
    }
}
