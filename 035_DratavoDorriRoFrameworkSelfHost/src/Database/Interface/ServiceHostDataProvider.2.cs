#region


using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Data.SqlClient;

#endregion

namespace Dratavo.DorriRo.Framework.SelfHost.Database.Interface {
   [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1121:UseBuiltInTypeAlias", Justification = "Reviewed.")]
   [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
   public sealed class ServiceHostDataProvider : IServiceHostDataProviderEx {

      #region Fields

      private readonly string m_connectionString;

      #endregion

      #region Constructors

      public ServiceHostDataProvider(string connectionString) {
         if (connectionString == null) {
            throw new System.ArgumentNullException("connectionString");
         }

         this.m_connectionString = connectionString;
      }

      #endregion

      #region Public Methods - IServiceHostDataProvider

      public void Update(ServiceHostData value, ServiceHostDataColumns ignoreColumns) {
         if (value == null) {
            throw new System.ArgumentNullException("value");
         }

         using (Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(this.m_connectionString)) {
            connection.Open();

            using (Microsoft.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
               command.CommandType = global::System.Data.CommandType.StoredProcedure;
               command.CommandText = "im_SetServiceHost";
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@serviceHostId", ServiceHostDataProvider.GetSafeParamValue(value.ServiceHostId)) { SqlDbType = System.Data.SqlDbType.Int });
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@hostId", ServiceHostDataProvider.GetSafeParamValue(value.HostId)) { SqlDbType = System.Data.SqlDbType.Int });
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@serviceName", ServiceHostDataProvider.GetSafeParamValue(value.ServiceName)) { SqlDbType = System.Data.SqlDbType.VarChar });
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@isMaster", ServiceHostDataProvider.GetSafeParamValue(value.IsMaster)) { SqlDbType = System.Data.SqlDbType.Bit });

               command.ExecuteNonQuery();
            }
         }
      }

      public async Task<int> UpdateAsync(ServiceHostData value, ServiceHostDataColumns ignoreColumns, CancellationToken cancellationToken) {
         int retVal = 1;
         if (value == null) {
            throw new System.ArgumentNullException("value");
         }

         using (Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(this.m_connectionString)) {
            await connection.OpenAsync(cancellationToken);

            using (Microsoft.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
               command.CommandType = global::System.Data.CommandType.StoredProcedure;
               command.CommandText = "im_SetServiceHost";
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@serviceHostId", ServiceHostDataProvider.GetSafeParamValue(value.ServiceHostId)) { SqlDbType = System.Data.SqlDbType.Int });
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@hostId", ServiceHostDataProvider.GetSafeParamValue(value.HostId)) { SqlDbType = System.Data.SqlDbType.Int });
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@serviceName", ServiceHostDataProvider.GetSafeParamValue(value.ServiceName)) { SqlDbType = System.Data.SqlDbType.VarChar });
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@isMaster", value.IsMaster) { SqlDbType = System.Data.SqlDbType.Bit });

               retVal = await command.ExecuteNonQueryAsync(cancellationToken);
            }
         }

         return retVal;
      }

      public void Insert(ServiceHostData value) {
         if (value == null) {
            throw new System.ArgumentNullException("value");
         }

         using (Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(this.m_connectionString)) {
            connection.Open();

            using (Microsoft.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
               command.CommandType = global::System.Data.CommandType.StoredProcedure;
               command.CommandText = "im_SetServiceHost";
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@hostId", ServiceHostDataProvider.GetSafeParamValue(value.HostId)) { SqlDbType = System.Data.SqlDbType.Int });
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@serviceName", ServiceHostDataProvider.GetSafeParamValue(value.ServiceName)) { SqlDbType = System.Data.SqlDbType.VarChar });
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@isMaster", ServiceHostDataProvider.GetSafeParamValue(value.IsMaster)) { SqlDbType = System.Data.SqlDbType.Bit });
               Microsoft.Data.SqlClient.SqlParameter ServiceHostIdOutput = new Microsoft.Data.SqlClient.SqlParameter("@serviceHostId", global::System.Data.SqlDbType.Int) { Size = int.MaxValue, Direction = System.Data.ParameterDirection.Output };
               command.Parameters.Add(ServiceHostIdOutput);
               command.ExecuteNonQuery();

               value.ServiceHostId = (int)ServiceHostDataProvider.GetSafeParamValue(ServiceHostIdOutput.Value);
            }
         }
      }

      public async Task<int> InsertAsync(ServiceHostData value, CancellationToken cancellationToken) {
         if (value == null) {
            throw new System.ArgumentNullException("value");
         }

         int retVal = 1;

         using (Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(this.m_connectionString)) {
            await connection.OpenAsync(cancellationToken);

            using (Microsoft.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
               command.CommandType = global::System.Data.CommandType.StoredProcedure;
               command.CommandText = "im_SetServiceHost";
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@hostId", ServiceHostDataProvider.GetSafeParamValue(value.HostId)) { SqlDbType = System.Data.SqlDbType.Int });
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@serviceName", ServiceHostDataProvider.GetSafeParamValue(value.ServiceName)) { SqlDbType = System.Data.SqlDbType.VarChar });
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@isMaster", ServiceHostDataProvider.GetSafeParamValue(value.IsMaster)) { SqlDbType = System.Data.SqlDbType.Bit });

               Microsoft.Data.SqlClient.SqlParameter ServiceHostIdOutput = new Microsoft.Data.SqlClient.SqlParameter("@serviceHostId", global::System.Data.SqlDbType.Int) { Size = int.MaxValue, Direction = System.Data.ParameterDirection.Output };
               command.Parameters.Add(ServiceHostIdOutput);

               retVal = await command.ExecuteNonQueryAsync(cancellationToken);
               value.ServiceHostId = (int)ServiceHostDataProvider.GetSafeParamValue(ServiceHostIdOutput.Value);
            }
         }

         return retVal;
      }

      public ICollection<ServiceHostData> GetAll() {
         using (Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(this.m_connectionString)) {
            connection.Open();

            using (Microsoft.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
               command.CommandType = global::System.Data.CommandType.StoredProcedure;
               command.CommandText = "im_GetServiceHost";
               List<ServiceHostData> retVal = new List<ServiceHostData>();

               using (Microsoft.Data.SqlClient.SqlDataReader reader = command.ExecuteReader()) {
                  OrdinalColumnMapping mapping = GetOrdinalColumnMapping(reader);

                  while (reader.Read()) {

                     retVal.Add(MapValues(reader,
                                 mapping));
                  }

               }

               return retVal;
            }
         }
      }

      public async Task<IEnumerable<ServiceHostData>> GetAllAsync(CancellationToken cancellationToken) {
         using (Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(this.m_connectionString)) {
            await connection.OpenAsync(cancellationToken);

            using (Microsoft.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
               command.CommandType = global::System.Data.CommandType.StoredProcedure;
               command.CommandText = "im_GetServiceHost";
               List<ServiceHostData> retVal = new List<ServiceHostData>();

               using (Microsoft.Data.SqlClient.SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken)) {
                  OrdinalColumnMapping mapping = GetOrdinalColumnMapping(reader);

                  while (await reader.ReadAsync(cancellationToken)) {

                     retVal.Add(MapValues(reader,
                                 mapping));
                  }

               }

               return retVal;
            }
         }
      }

      /// Get the record from database for the given parameters
      public ServiceHostData Get(int? serviceHostId) {
         using (Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(this.m_connectionString)) {
            connection.Open();

            using (Microsoft.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
               command.CommandType = global::System.Data.CommandType.StoredProcedure;
               command.CommandText = "im_GetServiceHost";
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@serviceHostId", ServiceHostDataProvider.GetSafeParamValue(serviceHostId)));
               using (Microsoft.Data.SqlClient.SqlDataReader reader = command.ExecuteReader()) {
                  OrdinalColumnMapping mapping = GetOrdinalColumnMapping(reader);

                  if (reader.Read()) {

                     return MapValues(reader,
                                 mapping);
                  }
               }

               return null;
            }
         }
      }

      /// Get the record from database for the given parameters
      public async Task<ServiceHostData> GetAsync(int? serviceHostId, CancellationToken cancellationToken) {
         using (Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(this.m_connectionString)) {
            await connection.OpenAsync(cancellationToken);

            using (Microsoft.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
               command.CommandType = global::System.Data.CommandType.StoredProcedure;
               command.CommandText = "im_GetServiceHost";
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@serviceHostId", ServiceHostDataProvider.GetSafeParamValue(serviceHostId)));
               using (Microsoft.Data.SqlClient.SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken)) {
                  OrdinalColumnMapping mapping = GetOrdinalColumnMapping(reader);

                  if (await reader.ReadAsync(cancellationToken)) {

                     return MapValues(reader,
                                 mapping);
                  }
               }

               return null;
            }
         }
      }

      #endregion

      #region Private Methods

      private ServiceHostData MapValues(global::Microsoft.Data.SqlClient.SqlDataReader reader,
                            OrdinalColumnMapping mapping) {
         return new ServiceHostData {
            ServiceHostId = (int)reader.GetValue(mapping.ServiceHostId),
            HostId = (int)reader.GetValue(mapping.HostId),
            ServiceName = (string)reader.GetValue(mapping.ServiceName),
            IsMaster = (bool)reader.GetValue(mapping.IsMaster)
         };
      }

      private System.Data.DataTable ConvertToDataTable(System.Collections.Generic.IEnumerable<int> idList) {
         System.Data.DataTable retVal = new System.Data.DataTable();
         retVal.Columns.Add(new System.Data.DataColumn("Id", typeof(int)) { AllowDBNull = false });

         foreach (var current in idList) {
            System.Data.DataRow row = retVal.NewRow();
            row["Id"] = current;
            retVal.Rows.Add(row);
         }

         return retVal;
      }

      private static object GetSafeParamValue(object value) {
         if (value is System.DateTime && (System.DateTime)value == System.DateTime.MinValue) {
            return System.DBNull.Value;
         }

         if (value == null) {
            return global::System.DBNull.Value;
         }

         if (value == global::System.DBNull.Value) {
            return null;
         }

         return value;
      }

      private static OrdinalColumnMapping GetOrdinalColumnMapping(global::Microsoft.Data.SqlClient.SqlDataReader reader) {
         return new OrdinalColumnMapping {
            ServiceHostId = reader.GetOrdinal("ServiceHostId"),
            HostId = reader.GetOrdinal("HostId"),
            ServiceName = reader.GetOrdinal("ServiceName"),
            IsMaster = reader.GetOrdinal("IsMaster")
         };
      }

      #endregion

      public IEnumerable<ServiceHostData> GetByHostIdAndServiceName(int hostId, string serviceName) {
         using (Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(this.m_connectionString)) {
            connection.Open();

            using (Microsoft.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
               command.CommandType = global::System.Data.CommandType.StoredProcedure;
               command.CommandText = "im_GetServiceHost";
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@hostId", ServiceHostDataProvider.GetSafeParamValue(hostId)));
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@serviceName", ServiceHostDataProvider.GetSafeParamValue(serviceName)));
               List<ServiceHostData> retVal = new List<ServiceHostData>();

               using (Microsoft.Data.SqlClient.SqlDataReader reader = command.ExecuteReader()) {
                  OrdinalColumnMapping mapping = GetOrdinalColumnMapping(reader);

                  while (reader.Read()) {
                     retVal.Add(MapValues(reader, mapping));
                  }
               }

               return retVal;
            }
         }
      }

      public async Task DeleteByHostIdAndServiceNameAsync(int hostId, string serviceName, CancellationToken cancellationToken) {
         using (Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(this.m_connectionString)) {
            await connection.OpenAsync(cancellationToken);

            using (Microsoft.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
               command.CommandType = global::System.Data.CommandType.StoredProcedure;
               command.CommandText = "im_DeleteServiceHost";
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@hostId", ServiceHostDataProvider.GetSafeParamValue(hostId)));
               command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@serviceName", ServiceHostDataProvider.GetSafeParamValue(serviceName)));

               await command.ExecuteNonQueryAsync(cancellationToken);
            }
         }
      }

      internal class OrdinalColumnMapping {
         public int ServiceHostId;
         public int HostId;
         public int ServiceName;
         public int IsMaster;
      }
   }
}
