/*
 * Holds the editable comm tracer settings (validity window, passcode and selected comm servers)
 * and saves them through DorriroAgentCommTracerConfigDataProvider. IsDirty compares the servers
 * against a live copy. Save writes the settings, clears the plain passcode and reloads both
 * copies.
 */
using log4net;
using Dratavo.DorriRo.Utility.Admin.Framework.DataProvider;
using Dratavo.DorriRo.Utility.Admin.Framework.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config
{
    public class MutableTracerConfig : TracerConfigModel, IMutableTracerConfig
    {
        public bool IsDirty 
        { 
            get
            {
                // A typed passcode always counts as a change: Save clears it afterwards, and it is
                // not compared with the live copy.
                if (string.IsNullOrWhiteSpace(TracerPasscode) == false)
                {
                    return true;
                }
                // Servers are matched by key and only IsSelected is compared; a differing count or
                // a missing key is a change.
                if (LiveConfig.CommServers.Count != CommServers.Count)
                {
                    return true;
                }
                foreach (var server in LiveConfig.CommServers)
                {
                    CommServer tracerServer;
                    if (!CommServers.TryGetValue(server.Key, out tracerServer))
                    {
                        return true;
                    }
                    if (server.Value.IsSelected != tracerServer.IsSelected)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        
        private LiveTracerConfig LiveConfig { get; }
        public MutableTracerConfig(ILiveTracerConfig liveConfig)
            : base(LogManager.GetLogger(typeof(MutableTracerConfig)))
        {
            LiveConfig = liveConfig as LiveTracerConfig ?? throw new ArgumentNullException(nameof(liveConfig));
        }

        public void SetTracerValidFrom(DateTime validFrom)
        {
            TracerValidFrom = validFrom;
        }
        public void SetTracerValidTo(DateTime validTo)
        {
            TracerValidTo = validTo;
        }
        public void SetTracerPasscode(string passcode)
        {
            TracerPasscode = passcode;
        }
        public void SetCommServers(Dictionary<string, CommServer> servers)
        {
            CommServers = servers;
        }

        public void Save()
        {
            SaveTracerSettings();
            // The plain passcode is cleared only after a successful write; if SaveTracerSettings
            // throws, it is kept.
            TracerPasscode = string.Empty;
            Load();
            LiveConfig.Load();
        }

        private bool LANDANIXSelected
        {
            get
            {
                // A missing key means not selected; the lookup follows the dictionary's own key
                // comparer.
                return (CommServers.TryGetValue("landanix", out CommServer landanix) && landanix.IsSelected);
            }
        }

        private bool XDSSelected
        {
            get
            {
                return (CommServers.TryGetValue("xds", out CommServer xds) && xds.IsSelected);
            }
        }

        private static string GeneratePasscodeFromPassword(string password)
        {
            using (SHA256 mySHA256 = SHA256.Create())
            {
                // SHA-256 of the UTF-8 bytes, written as lowercase hex: the 32 digest bytes become
                // 64 characters.
                byte[] raw_digest = mySHA256.ComputeHash(Encoding.UTF8.GetBytes(password));
                StringBuilder sBuilder = new StringBuilder();

                // Convert byte array to a string  
                for (int i = 0; i < raw_digest.Length; i++)
                {
                    sBuilder.Append(raw_digest[i].ToString("x2"));
                }
                return sBuilder.ToString();
            }
        }

        private void SaveTracerSettings()
        {
            try
            {
                // A null or empty passcode is passed on as it is, without hashing.
                string encoded_passcode = string.IsNullOrEmpty(TracerPasscode) ? TracerPasscode : GeneratePasscodeFromPassword(TracerPasscode);
                DorriroAgentCommTracerConfigDataProvider.SetCommTracerConfig(TracerValidFrom, TracerValidTo, encoded_passcode, LANDANIXSelected, XDSSelected);
            }
            catch (Exception e)
            {
                Log.Error($"Failed to set comm tracer config: {e}");
                // Rethrown only when tracer settings were changed, so an unchanged tracer does not
                // fail the save of the other settings.
                if (IsDirty)
                {
                    throw;
                }
            }
        }

    }
}
