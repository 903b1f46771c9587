using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Threading;

namespace Dratavo.DorriRo.Framework.SelfHost.Database.Interface
{
    [GeneratedCodeAttribute ( "NG Code Generator", "1.0" )]
    public sealed class ServiceHostDataProvider : IServiceHostDataProviderEx, IServiceHostDataProvider
    {
        private readonly string _connectionString;

        public ServiceHostDataProvider ( string connectionString )
        {
            if ( connectionString == null )
            {
                throw new ArgumentNullException ( "connectionString" );
            }

            this._connectionString = connectionString;
        }

        public void Update ( ServiceHostData value, ServiceHostDataColumns ignoreColumns )
        {
            if ( value == null )
            {
                throw new ArgumentNullException ( "value" );
            }

            using ( SqlConnection connection = new SqlConnection ( this._connectionString ) )
            {
                connection.Open ();
                using ( SqlCommand command = connection.CreateCommand () )
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_SetServiceHost";

                    command.Parameters.Add ( new SqlParameter ( "@serviceHostId", DbValue ( value.ServiceHostId ) ) { SqlDbType = SqlDbType.Int } );

                    command.Parameters.Add ( new SqlParameter ( "@hostId", DbValue ( value.HostId ) ) { SqlDbType = SqlDbType.Int } );

                    command.Parameters.Add ( new SqlParameter ( "@serviceName", DbValue ( value.ServiceName ) ) { SqlDbType = SqlDbType.VarChar } );

                    command.Parameters.Add ( new SqlParameter ( "@isMaster", DbValue ( value.IsMaster ) ) { SqlDbType = SqlDbType.Bit } );

                    command.ExecuteNonQuery ();
                }
            }
        }

        public async Task<int> UpdateAsync ( ServiceHostData value, ServiceHostDataColumns ignoreColumns, CancellationToken cancellationToken )
        {
            if ( value == null )
            {
                throw new ArgumentNullException ( "value" );
            }

            using ( SqlConnection connection = new SqlConnection ( this._connectionString ) )
            {
                await connection.OpenAsync ( cancellationToken );
                using ( SqlCommand command = connection.CreateCommand () )
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_SetServiceHost";

                    command.Parameters.Add ( new SqlParameter ( "@serviceHostId", DbValue ( value.ServiceHostId ) ) { SqlDbType = SqlDbType.Int } );

                    command.Parameters.Add ( new SqlParameter ( "@hostId", DbValue ( value.HostId ) ) { SqlDbType = SqlDbType.Int } );

                    command.Parameters.Add ( new SqlParameter ( "@serviceName", DbValue ( value.ServiceName ) ) { SqlDbType = SqlDbType.VarChar } );

                    command.Parameters.Add ( new SqlParameter ( "@isMaster", value.IsMaster ) { SqlDbType = SqlDbType.Bit } );

                    return await command.ExecuteNonQueryAsync ( cancellationToken );
                }
            }
        }

        public void Insert ( ServiceHostData value )
        {
            if ( value == null )
            {
                throw new ArgumentNullException ( "value" );
            }

            using ( SqlConnection connection = new SqlConnection ( this._connectionString ) )
            {
                connection.Open ();

                using ( SqlCommand command = connection.CreateCommand () )
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_SetServiceHost";

                    command.Parameters.Add ( new SqlParameter ( "@hostId", DbValue ( value.HostId ) ) { SqlDbType = SqlDbType.Int } );

                    command.Parameters.Add ( new SqlParameter ( "@serviceName", DbValue ( value.ServiceName ) ) { SqlDbType = SqlDbType.VarChar } );

                    command.Parameters.Add ( new SqlParameter ( "@isMaster", DbValue ( value.IsMaster ) ) { SqlDbType = SqlDbType.Bit } );

                    var serviceHostIdOutput = new SqlParameter ( "@serviceHostId", SqlDbType.Int, Int32.MaxValue );
                    serviceHostIdOutput.Direction = ParameterDirection.Output;
                    command.Parameters.Add ( serviceHostIdOutput );

                    command.ExecuteNonQuery ();
                    value.ServiceHostId = ( int ) DbValue ( serviceHostIdOutput.Value );
                }
            }
        }

        public async Task<int> InsertAsync ( ServiceHostData value, CancellationToken cancellationToken )
        {
            if ( value == null )
            {
                throw new ArgumentNullException ( "value" );
            }

            using ( SqlConnection connection = new SqlConnection ( this._connectionString ) )
            {
                await connection.OpenAsync ( cancellationToken );

                using ( SqlCommand command = connection.CreateCommand () )
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_SetServiceHost";

                    command.Parameters.Add ( new SqlParameter ( "@hostId", DbValue ( value.HostId ) ) { SqlDbType = SqlDbType.Int } );

                    command.Parameters.Add ( new SqlParameter ( "@serviceName", DbValue ( value.ServiceName ) ) { SqlDbType = SqlDbType.VarChar } );

                    command.Parameters.Add ( new SqlParameter ( "@isMaster", DbValue ( value.IsMaster ) ) { SqlDbType = SqlDbType.Bit } );

                    var ServiceHostIdOutput = new SqlParameter ( "@serviceHostId", SqlDbType.Int, Int32.MaxValue );
                    ServiceHostIdOutput.Direction = ParameterDirection.Output;
                    command.Parameters.Add ( ServiceHostIdOutput );

                    var returnValue = await command.ExecuteNonQueryAsync ( cancellationToken );
                    value.ServiceHostId = ( int ) DbValue ( ServiceHostIdOutput.Value );
                    return returnValue;
                }
            }
        }

        public ICollection<ServiceHostData> GetAll ()
        {
            using ( SqlConnection connection = new SqlConnection ( this._connectionString ) )
            {
                connection.Open ();
                using ( SqlCommand command = connection.CreateCommand () )
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetServiceHost";
                    List<ServiceHostData> result = new List<ServiceHostData> ();
                    using ( SqlDataReader reader = command.ExecuteReader () )
                    {
                        var mapping = GetOrdinalMapping ( reader );

                        while ( reader.Read () )
                        {
                            result.Add ( Read ( reader, mapping ) );
                        }
                    }

                    return result;
                }
            }
        }

        public async Task<IEnumerable<ServiceHostData>> GetAllAsync ( CancellationToken cancellationToken )
        {
            using ( SqlConnection connection = new SqlConnection ( this._connectionString ) )
            {
                await connection.OpenAsync ( cancellationToken );
                using ( SqlCommand command = connection.CreateCommand () )
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetServiceHost";
                    List<ServiceHostData> result = new List<ServiceHostData> ();
                    using ( SqlDataReader reader = await command.ExecuteReaderAsync ( cancellationToken ) )
                    {
                        var mapping = GetOrdinalMapping ( reader );

                        while ( await reader.ReadAsync ( cancellationToken ) )
                        {
                            result.Add ( Read ( reader, mapping ) );
                        }
                    }

                    return result;
                }
            }
        }

        public ServiceHostData Get ( int? serviceHostId )
        {
            using ( SqlConnection connection = new SqlConnection ( this._connectionString ) )
            {
                connection.Open ();

                using ( SqlCommand command = connection.CreateCommand () )
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetServiceHost";

                    command.Parameters.Add ( new SqlParameter ( "@serviceHostId", DbValue ( serviceHostId ) ) );

                    using ( SqlDataReader reader = command.ExecuteReader () )
                    {
                        var mapping = GetOrdinalMapping ( reader );

                        if ( reader.Read () )
                        {
                            return Read ( reader, mapping );
                        }
                    }
                }
            }
            return null;
        }

        public async Task<ServiceHostData> GetAsync ( int? serviceHostId, CancellationToken cancellationToken )
        {
            using ( SqlConnection connection = new SqlConnection ( this._connectionString ) )
            {
                await connection.OpenAsync ( cancellationToken );

                using ( SqlCommand command = connection.CreateCommand () )
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetServiceHost";

                    command.Parameters.Add ( new SqlParameter ( "@serviceHostId", DbValue ( serviceHostId ) ) );

                    using ( SqlDataReader reader = await command.ExecuteReaderAsync ( cancellationToken ) )
                    {
                        var mapping = GetOrdinalMapping ( reader );

                        if ( await reader.ReadAsync ( cancellationToken ) )
                        {
                            return Read ( reader, mapping );
                        }
                    }
                }
            }
            return null;
        }

        ServiceHostData Read ( SqlDataReader reader, OrdinalColumnMapping mapping )
        {
            return new ServiceHostData
            {
                ServiceHostId = ( int ) reader.GetValue ( mapping.ServiceHostId ),
                HostId = ( int ) reader.GetValue ( mapping.HostId ),
                ServiceName = ( string ) reader.GetValue ( mapping.ServiceName ),
                IsMaster = ( bool ) reader.GetValue ( mapping.IsMaster )
            };
        }

        DataTable ConvertToIdTable ( IEnumerable<int> ids )
        {
            var idTable = new DataTable ();
            idTable.Columns.Add ( new DataColumn ( "Id", typeof ( int ) ) { AllowDBNull = false } );

            foreach ( var id in ids )
            {
                DataRow row = idTable.NewRow ();
                row [ "Id" ] = id;
                idTable.Rows.Add ( row );
            }

            return idTable;
        }

        static object DbValue ( object value )
        {
            if ( ( value is DateTime ) && ( ( DateTime ) value == DateTime.MinValue ) )
            {
                return DBNull.Value;
            }
            if ( value == null )
            {
                return DBNull.Value;
            }
            if ( value == DBNull.Value )
            {
                return null;
            }
            return value;
        }

        static OrdinalColumnMapping GetOrdinalMapping ( SqlDataReader reader )
        {
            return new OrdinalColumnMapping
            {
                ServiceHostId = reader.GetOrdinal ( "ServiceHostId" ),
                HostId = reader.GetOrdinal ( "HostId" ),
                ServiceName = reader.GetOrdinal ( "ServiceName" ),
                IsMaster = reader.GetOrdinal ( "IsMaster" )
            };
        }

        internal class OrdinalColumnMapping
        {
            public int ServiceHostId;
            public int HostId;
            public int ServiceName;
            public int IsMaster;
        }

        public IEnumerable<ServiceHostData> GetByHostIdAndServiceName ( int hostId, string serviceName )
        {
            using ( SqlConnection connection = new SqlConnection ( this._connectionString ) )
            {
                connection.Open ();

                using ( SqlCommand command = connection.CreateCommand () )
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetServiceHost";

                    command.Parameters.Add ( new SqlParameter ( "@hostId", DbValue ( hostId ) ) );
                    command.Parameters.Add ( new SqlParameter ( "@serviceName", DbValue ( serviceName ) ) );
                    List<ServiceHostData> result = new List<ServiceHostData> ();

                    using ( SqlDataReader reader = command.ExecuteReader () )
                    {
                        var mapping = GetOrdinalMapping ( reader );

                        while ( reader.Read () )
                        {
                            result.Add ( Read ( reader, mapping ) );
                        }
                    }

                    return result;
                }
            }
        }

        public async Task DeleteByHostIdAndServiceNameAsync ( int hostId, string serviceName, CancellationToken cancellationToken )
        {
            using ( SqlConnection connection = new SqlConnection ( this._connectionString ) )
            {
                await connection.OpenAsync ( cancellationToken );

                using ( SqlCommand command = connection.CreateCommand () )
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_DeleteServiceHost";

                    command.Parameters.Add ( new SqlParameter ( "@hostId", DbValue ( hostId ) ) );
                    command.Parameters.Add ( new SqlParameter ( "@serviceName", DbValue ( serviceName ) ) );

                    await command.ExecuteNonQueryAsync ( cancellationToken );
                }
            }
        }
    }
}
