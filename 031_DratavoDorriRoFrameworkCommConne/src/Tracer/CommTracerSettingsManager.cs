/*
 * Bridges stored tracer settings to a Comm DebugHandler and forwards WebSocket traffic to an
 * attached debugger. Refresh reloads the provider under a lock and applies the result: auth window
 * and passcode, and the debug level for either the Xds or the Landanix side. The LogWsToTracer
 * overloads run on the traffic path and check the handler's active state, the auth window and the
 * flag mask before sending. A send failure or an expired window clears the handler.
 */
using System;
using log4net;

namespace Dratavo.DorriRo.Framework.CommConnections.Common.Tracer
{
    public sealed class CommTracerSettingsManager
    {
        private readonly ILog mLogger = LogManager.GetLogger(typeof(CommTracerSettingsManager));
        private readonly object mLock = new object();
        private readonly ICommTracerSettingsProvider mProvider;
        private readonly Comm.Protocol.DebugHandler mHandler;
        private readonly DebuggableCommConnection mDebuggableConnection;
        /// <summary>
        /// This holds the last applied settings, so ApplySettings can skip reapplying an identical
        /// config.
        /// </summary>
        private DorriroCommTracerSettings mCurrentSettings;

        public Comm.Protocol.DebugHandler DebugHandler => mHandler;

        /// <summary>
        /// The connection kind is fixed here and chooses which debug level ApplySettings takes from
        /// each config.
        /// </summary>
        public CommTracerSettingsManager(Comm.Protocol.DebugHandler handler, ICommTracerSettingsProvider provider, DebuggableCommConnection debuggableConnection = DebuggableCommConnection.Landanix)
        {
            mHandler = handler ?? throw new ArgumentNullException(nameof(handler));
            mProvider = provider ?? throw new ArgumentNullException(nameof(provider));
            mDebuggableConnection = debuggableConnection;
        }
        
        public void LogWsToTracer(string payload, Comm.Protocol.CommDebugMsg.DebugFlags flags, Comm.IConnection connection)
        {
            // Only WebSocket connections are traced, and only while the handler is active.
            if(!mHandler.IsActive || !(connection is Comm.WebSocketConnection))
            {
                return;
            }

            // An expired window turns tracing off and clears the handler, so later calls stop at
            // the first check until settings are reapplied and the handler is reactivated.
            if(!IsIsPasscodeValidInCurrentTime())
            {
                mHandler.IsActive = false;
                Comm.Log.Warning($"{connection}: SendDebugMessage: Passcode expired.");
                mHandler.Clear();
                return;
            }

            Comm.Protocol.ICommConnection cmDebugConnection = mHandler.DebugConnection;
            // Nothing is sent without a connected debug link or when none of the given flags are
            // enabled on the handler.
            if(cmDebugConnection?.DataLink == null
               || !cmDebugConnection.DataLink.IsConnected
               || !mHandler.IsActive
               || (mHandler.DebugFlags & flags) == 0)
            {
                return;
            }
           
            Comm.Protocol.CommDebugMsg commDebugMsg = new Comm.Protocol.CommDebugMsg
            {
                Flags = flags,
                Command = Comm.Protocol.CommDebugMsg.DebugCommand.WebSocketData,
                Message = payload,
                Address = connection.RemoteEndPointAsString,
                SubType = Comm.Protocol.CommDebugMsg.DebugSubType.DebugCommon
            };

            SendDebugMessage(commDebugMsg);
        }

        public void LogWsToTracer(Comm.Protocol.PocketMessage msg, Comm.Protocol.CommDebugMsg.DebugFlags flags, Comm.IConnection connection)
        {
            // The message is forwarded only if its WebSocket direction flag is enabled on the
            // handler.
            if ((mHandler.DebugFlags & flags & (DebugFlagsExtensions.WsInbound |
                DebugFlagsExtensions.WsOutbound)) == 0)
            {
                return;
            }            

            mHandler.SendDebugMessage(msg, flags, connection);
        }

        /// <summary>
        /// With no auth settings the window counts as open. Both bounds are exclusive, so the exact
        /// start or end instant fails.
        /// </summary>
        private bool IsIsPasscodeValidInCurrentTime()
        {
            if (mHandler.TracerAuthSettings == null)
            {
                return true;
            }

            DateTime now = DateTime.UtcNow;

            return now > mHandler.TracerAuthSettings.ValidFromUtc && now < mHandler.TracerAuthSettings.ValidToUtc;
        }

        private void SendDebugMessage(Comm.Protocol.CommDebugMsg msg)
        {
            Comm.Protocol.ICommConnection cmDebugConnection = mHandler.DebugConnection;
            if (cmDebugConnection?.DataLink == null || !cmDebugConnection.DataLink.IsConnected)
            {
                return;
            }

            try
            {
                cmDebugConnection.Send(msg);
            }
            catch (Exception ex)
            {
                Comm.Log.Error($"{cmDebugConnection}: Error sending message to debugger");
                Comm.Log.Error(ex.ToString());

                // After a send error the handler is cleared, so tracing does not retry on a broken
                // link.
                mHandler.Clear();
            }
        }

        public void Refresh()
        {
            // The lock serializes concurrent refreshes. Any reload or apply failure is logged, and
            // the previous settings stay applied.
            lock (mLock)
            {
                try
                {
                    mProvider.Reload();
                    DorriroCommTracerSettings freshSettings = mProvider.Current;

                    ApplySettings(freshSettings);
                }
                catch (Exception ex)
                {
                    mLogger.Error("CommTracerSettingsManager: failed to refresh settings.", ex);
                }
            }
        }

        private void ApplySettings(DorriroCommTracerSettings cfg)
        {
            if (mCurrentSettings != null && IsSameConfig(mCurrentSettings, cfg))
            {
                return;
            }

            Comm.Protocol.CommTracerAuthSettings auth = new Comm.Protocol.CommTracerAuthSettings
            {
                ValidFromUtc = cfg.ValidFromUtc,
                ValidToUtc = cfg.ValidToUtc,
                Passcode = cfg.Passcode
            };

            // This flag feeds only the log line; the handler gets the auth settings whether or not
            // the window is open now.
            bool isAuthWindowValid = DateTime.UtcNow > cfg.ValidFromUtc && DateTime.UtcNow < cfg.ValidToUtc;

            mHandler.TracerAuthSettings = auth;

            // DebuggableCommConnection.Server is an alias of Xds, so it takes the Xds level. Any
            // other value throws, and Refresh logs that.
            CommDebugLevel newDebugLevel = (mDebuggableConnection == DebuggableCommConnection.Xds) ? cfg.XdsDebugLevel :
                                           (mDebuggableConnection == DebuggableCommConnection.Landanix) ? cfg.LandanixDebugLevel :
                                           throw new ArgumentOutOfRangeException();
            
            if ((int)newDebugLevel != mHandler.DebugLevel)
            { 
                mHandler.DebugLevel = (int)newDebugLevel;
            }

            // The config is recorded only after the handler is updated, so a throw above leaves
            // the old comparison baseline.
            mCurrentSettings = cfg;
            mLogger.Info($"CommTracer settings applied. Level={mHandler.DebugLevel}, WindowValid={isAuthWindowValid}");
        }

        private static bool IsSameConfig(DorriroCommTracerSettings a, DorriroCommTracerSettings b)
        {
            return a.ValidFromUtc == b.ValidFromUtc &&
                   a.ValidToUtc == b.ValidToUtc &&
                   string.Equals(a.Passcode, b.Passcode, StringComparison.Ordinal) &&
                   a.LandanixDebugLevel == b.LandanixDebugLevel &&
                   a.XdsDebugLevel == b.XdsDebugLevel;
        }
    }
}
