/*
 * Loads the chat switches from the system database through a stored procedure and keeps them in
 * static caches shared by all callers. GetConfiguration reads under a lock and keeps the result
 * until a caller asks for a refresh. IsAdminDisabled and IsEnabled take their value from the first
 * result once and keep it for the life of the process, so a later refresh changes what
 * GetConfiguration returns but not IsEnabled.
 */
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Framework.Core.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Dratavo.DorriRo.LiveSupport.Integration.Common
{
    public static class ChatIntegrationConfig
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ChatIntegrationConfig));
        private static readonly object _syncRoot = new object();
        /// <summary>
        /// Evaluated on the first access of IsEnabled, which starts the first database read if
        /// nothing is cached yet. If that read fails, IsEnabled is false, because IsAdminDisabled
        /// then defaults to true.
        /// </summary>
        private static readonly Lazy<bool> _isMellerexServerAvailable = new Lazy<bool>(() => !IsAdminDisabled);

        private static ChatConfiguration _chatConfiguration = null;
        private static bool? _isAdminDisabled;

        public static bool IsEnabled => _isMellerexServerAvailable.Value;

        public static ChatConfiguration GetConfiguration(bool refreshCache)
        {
            // Fast path without the lock. The check is repeated inside the lock because another
            // thread may have filled the cache in the meantime.
            if (_chatConfiguration != null && !refreshCache)
            {
                return _chatConfiguration;
            }

            lock (_syncRoot)
            {
                if (_chatConfiguration != null && !refreshCache)
                {
                    return _chatConfiguration;
                }

                try
                {
                    _chatConfiguration = ReadGlobalCofigsFromSystemDatabase();
                }
                catch (Exception ex)
                {
                    // On failure the previously cached value stays and is returned. On a first
                    // read that value is null, so callers must handle null.
                    _logger.Error("Failed to read chat configuration from the system database", ex);
                }

                return _chatConfiguration;
            }
        }

        private static bool IsAdminDisabled
        {
            get
            {
                if (!_isAdminDisabled.HasValue)
                {
                    var chatConfiguration = GetConfiguration(false);
                    // A missing configuration counts as admin disabled. That answer is cached as
                    // well, so this property never retries the database.
                    _isAdminDisabled = (chatConfiguration?.IsAdminDisabled ?? true);
                }

                return _isAdminDisabled.Value;
            }
        }

        private static ChatConfiguration ReadGlobalCofigsFromSystemDatabase()
        {
            using (var connection = new SqlConnection(ConfigurationManager.Default.GetConnectionString("SystemDatabaseConnection")))
            {
                connection.Open();
                using (var command = new SqlCommand("im_GetGlobalConfigs", connection) { CommandType = CommandType.StoredProcedure })
                {
                    // All three names are passed as one comma-separated string. The TryGetValue
                    // lookups below tolerate any name that comes back with no row.
                    command.Parameters.AddWithValue("names", "Mellerex.IsEnabled,Mellerex.IsSrEnabled,Mellerex.AdminDisabled");

                    var globalConfigs = new Dictionary<string, Tuple<object, object>>();

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Add throws on a repeated Name, which GetConfiguration catches and
                            // logs as a failed read.
                            globalConfigs.Add((string)reader["Name"], new Tuple<object, object>(reader["IntValue"], reader["StrValue"]));
                        }
                    }

                    globalConfigs.TryGetValue("Mellerex.IsEnabled", out Tuple<object, object> isEnabled);
                    globalConfigs.TryGetValue("Mellerex.AdminDisabled", out Tuple<object, object> isAdminDisabled);
                    globalConfigs.TryGetValue("Mellerex.IsSrEnabled", out Tuple<object, object> isSrEnabled);

                    // Only the integer column decides each flag. Convert.ToBoolean maps 0 to false
                    // and any other number to true.
                    object isAdhocEnabled = isEnabled?.Item1;
                    object adminDisabled = isAdminDisabled?.Item1;
                    object isSupportRequestEnabled = isSrEnabled?.Item1;

                    // A missing row or a null value means adhoc and support requests are enabled
                    // and admin is not disabled. For example, IntValue 0 for Mellerex.IsEnabled
                    // gives IsAdhocEnabled false.
                    var chatConfiguration = new ChatConfiguration
                    {
                        IsAdhocEnabled = (isAdhocEnabled == DBNull.Value || isAdhocEnabled == null || Convert.ToBoolean(isAdhocEnabled, CultureInfo.InvariantCulture)),
                        IsAdminDisabled = (adminDisabled != DBNull.Value && adminDisabled != null && Convert.ToBoolean(adminDisabled, CultureInfo.InvariantCulture)),
                        IsSupportRequestEnabled = (isSupportRequestEnabled == DBNull.Value || isSupportRequestEnabled == null || Convert.ToBoolean(isSupportRequestEnabled, CultureInfo.InvariantCulture))
                    };

                    connection.Close();
                    return chatConfiguration;
                }
            }
        }
    }
}
