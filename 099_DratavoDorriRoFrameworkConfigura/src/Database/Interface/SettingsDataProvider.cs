using Microsoft.Data.SqlClient;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Dratavo.DorriRo.Framework.Configuration.Database.Interface
{
    [GeneratedCode("NG Code Generator", "1.0")]
    [ExcludeFromCodeCoverage]
    public sealed class SettingsDataProvider : ISettingsDataProvider
    {
        private readonly string connectionString;

        public SettingsDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            this.connectionString = connectionString;
        }

        public void SetGlobalSetting(string settingName, int? intValue, string strValue)
        {
            if (string.IsNullOrWhiteSpace(settingName))
            {
                throw new ArgumentNullException("settingName");
            }

            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_SetGlobalConfigProperty";

                    command.Parameters.Add(new SqlParameter("@name", settingName) { SqlDbType = SqlDbType.NVarChar });

                    command.Parameters.Add(new SqlParameter("@intValue", ToDbNull(intValue)) { SqlDbType = SqlDbType.Int });

                    command.Parameters.Add(new SqlParameter("@strValue", ToDbNull(strValue)) { SqlDbType = SqlDbType.NVarChar });

                    command.ExecuteNonQuery();
                }
            }
        }

        public ICollection<SettingsData> GetAllByGroupId(int? groupId)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = @"im_GetAllSettings";

                    command.Parameters.Add(new SqlParameter("@groupId", ToDbNull(groupId)));

                    var result = new List<SettingsData>();

                    using (var dataReader = command.ExecuteReader())
                    {
                        var ordinalMapping = SetOrdinalColumnMapping(dataReader);

                        while (dataReader.Read())
                        {
                            result.Add(MapToObject(dataReader, ordinalMapping));
                        }
                    }

                    return result;
                }
            }
        }

        private SettingsData MapToObject(SqlDataReader dataReader, OrdinalColumnMapping ordinalMapping)
        {
            var settingsData = new SettingsData();

            object tempValue = dataReader.GetValue(ordinalMapping.UserId);
            if (tempValue != DBNull.Value)
            {
                settingsData.UserId = (Guid)tempValue;
            }

            tempValue = dataReader.GetValue(ordinalMapping.GroupId);
            if (tempValue != DBNull.Value)
            {
                settingsData.GroupId = (int?)tempValue;
            }

            settingsData.Name = (string)dataReader.GetValue(ordinalMapping.Name);

            tempValue = dataReader.GetValue(ordinalMapping.Data);
            if (tempValue != DBNull.Value)
            {
                settingsData.Data = (string)tempValue;
            }

            return settingsData;
        }

        internal class OrdinalColumnMapping
        {
            public int GroupId;

            public int UserId;

            public int Name;

            public int Data;
        }

        private DataTable ToId(IEnumerable<int> ids)
        {
            DataTable tempIds = new DataTable();
            tempIds.Columns.Add(new DataColumn("Id", typeof(int))
            {
                AllowDBNull = false
            });

            foreach (int id in ids)
            {
                DataRow nextRow = tempIds.NewRow();
                nextRow["Id"] = id;

                tempIds.Rows.Add(nextRow);
            }

            return tempIds;
        }

        /// <summary>
        /// Used to convert null or DateTime.MinValue values to DBNull.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object ToDbNull(object value)
        {
            if ((value is DateTime) && ((DateTime)value == DateTime.MinValue))
            {
                return DBNull.Value;
            }
            else if (value == null)
            {
                return DBNull.Value;
            }
            else if (value == DBNull.Value)
            {
                return null;
            }
            else
            {
                return value;
            }
        }

        private static OrdinalColumnMapping SetOrdinalColumnMapping(SqlDataReader dataReader)
        {
            var ordinalMapping = new OrdinalColumnMapping();

            ordinalMapping.GroupId = dataReader.GetOrdinal("GroupId");
            ordinalMapping.UserId = dataReader.GetOrdinal("UserId");
            ordinalMapping.Name = dataReader.GetOrdinal("Name");
            ordinalMapping.Data = dataReader.GetOrdinal("Data");

            return ordinalMapping;
        }

        public SettingsData Get(string name)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = @"im_GetSettings";

                    command.Parameters.Add(new SqlParameter("@Name", ToDbNull(name)));

                    using (var dataReader = command.ExecuteReader())
                    {
                        var ordinalMapping = SetOrdinalColumnMapping(dataReader);

                        if (dataReader.Read())
                        {
                            return MapToObject(dataReader, ordinalMapping);
                        }
                    }
                }
            }

            return null;
        }

        public ICollection<SettingsData> GetAll(int? groupId)
        {
            return GetAllByGroupId(groupId);
        }

        public ICollection<SettingsData> GetAll()
        {
            return GetAllByGroupId(null);
        }

        public void Delete(IEnumerable<string> settingList)
        {
            var settings = string.Join(",", settingList);

            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = @"im_DeleteGlobalSettings";

                    command.Parameters.Add(new SqlParameter("@names", ToDbNull(settings)));
                    command.ExecuteNonQuery();
                }
            }
        }

        public void Delete(int groupId, string settingList)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = @"im_DeleteGroupSettings";

                    command.Parameters.Add(new SqlParameter("@names", ToDbNull(settingList)));
                    command.Parameters.Add(new SqlParameter("@GroupId", ToDbNull(groupId)));

                    command.ExecuteNonQuery();
                }
            }
        }

        public void Update(IEnumerable<SettingsData> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            DataTable settings = ToTable(entities);

            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = @"im_UpdateSettings";

                    command.Parameters.Add(new SqlParameter("@settings", settings) { SqlDbType = SqlDbType.Structured });
                    command.ExecuteNonQuery();
                }
            }
        }

        private static DataTable ToTable(IEnumerable<SettingsData> entities)
        {
            DataTable settings = new DataTable();

            settings.Columns.Add(new DataColumn("GroupId", typeof(int))
            {
                AllowDBNull = true
            });

            settings.Columns.Add(new DataColumn("UserId", typeof(Guid))
            {
                AllowDBNull = true
            });

            settings.Columns.Add(new DataColumn("Name", typeof(string))
            {
                AllowDBNull = false,
                MaxLength = 80
            });

            settings.Columns.Add(new DataColumn("Data", typeof(string))
            {
                AllowDBNull = true
            });

            foreach (var item in entities)
            {
                DataRow row = settings.NewRow();

                row["GroupId"] = ToDbNull(item.GroupId);
                row["UserId"] = ToDbNull(item.UserId);
                row["Name"] = ToDbNull(item.Name);
                row["Data"] = ToDbNull(item.Data);

                settings.Rows.Add(row);
            }

            return settings;
        }
    }
}
