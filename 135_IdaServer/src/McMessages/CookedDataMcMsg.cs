/*
 * Reads a cooked-data device message, writes its readings to SQL Server and replies with an
 * acknowledgement. DeserializePayload fills the header fields and one array per kind of reading.
 * For each section it picks a legacy or current reader, or skips the section, by agent version and
 * device OS. ProcessAsync then runs WriteDBAsync under a throttle with up to three tries, and
 * SerializePayload builds the reply from the acknowledgement fields that ProcessAsync sets.
 * WriteDBAsync maps each time slot to a message Guid in m_messages, writes every reading with the
 * Guid found for its time (by SqlBulkCopy or by batched INSERT text), and writes the message rows
 * last; m_writeStep and m_writesDone let a retry without a transaction skip writes that already
 * succeeded.
 */
using Ida.Server.Common;
using Ida.Server.InsightDB;
using Ida.Server.InsightDB.Interfaces;
using Ida.Server.Logging;
using Ida.Server.Utils;
using System.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Dratavo.Comm.Protocol;
using static Dratavo.Comm.Protocol.Extension;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace Ida.Server.McMessages;

internal sealed class CookedDataMcMsg : Message
{
   /// <summary>
   /// Schema of the cook_Message rows written on the bulk-copy path; rows are added positionally,
   /// so this order must match the argument order of Rows.Add in WriteDBAsync.
   /// </summary>
   private static readonly DataColumn[] s_messageColumns =
   [
      new DataColumn( "MessageId", typeof( Guid ) ),
      new DataColumn( "McDeviceId", typeof( string ) ),
      new DataColumn( "StartTime", typeof( DateTime ) ),
      new DataColumn( "DeviceTimeZoneOffset", typeof( int ) ),
      new DataColumn( "ArrivedAt", typeof( DateTime ) ),
      new DataColumn( "AgentVersion", typeof( long ) )
   ];

   private static readonly ILogger s_logger = ApplicationLogging.CreateLogger<CookedDataMcMsg>();

   /// <summary>
   /// Process-wide switch shared by every instance: true writes with SqlBulkCopy, false with
   /// batched INSERT statements built as text.
   /// </summary>
   public static bool UseBulkCopy { get; set; } = true;
   /// <summary>
   /// Read only on the bulk-copy path; when true, all table writes of one try commit or roll back
   /// together, and m_writesDone is not advanced, so a retry repeats every write.
   /// </summary>
   public static bool UseTransaction { get; set; } = false;
   /// <summary>
   /// Read from the global configuration on first access and then cached by Lazy for the process
   /// lifetime.
   /// </summary>
   private static readonly Lazy<string> s_sqlConnectionString = new Lazy<string>( () => Container.GetService<IConfigurationService>().Get().GlobalConfiguration[ "sqlConnectionString" ] );
   /// <summary>
   /// Maps a slot start time to the message Guid that rows from that slot reference; filled by
   /// WriteDBAsync and written last as the message rows.
   /// </summary>
   private readonly Dictionary<long, Guid> m_messages = new Dictionary<long, Guid>();
   /// <summary>
   /// One hour in milliseconds, the step between the message slots created from m_timeStart up to
   /// m_timeEnd.
   /// </summary>
   private static readonly long yieldTimeSpan = (long)TimeSpan.FromHours( 1 ).TotalMilliseconds;
   private static readonly CultureInfo s_culture = new CultureInfo( "en-US" );
   private uint m_firmwareVersion;
   private long m_timeStart;
   private long m_timeEnd;
   private string m_deviceId;
   private byte m_cookerVersion;
   private int m_clientOffset;
   private long m_agentVersion;
   private int m_acknowledgeStatus;
   private string m_deviceTime = "";
   private string m_timezone = "";
   private bool m_oldMessage;
   private string m_phoneNumber = "";
   private int m_msisdn;
   private AppData[]? m_appData;
   private AppEvent[]? m_appEvent;
   private Location[]? m_locations;
   private DeviceData[]? m_deviceData;
   private WifiInfo[]? m_wifiInfo;
   private Wifi[]? m_wifi;
   private WebAppData[]? m_webAppData;
   private WebAppError[]? m_webAppErrors;
   private SmartBatteryData[]? m_batteryData;
   private AppUnlistedData[]? m_appAddedRemoved;
   private MabsData[]? m_mabsData;
   private Stopwatch? m_deserializeTime;
   private int m_payloadSize;
   private TimeSpan m_queryTime = TimeSpan.Zero;
   private int m_queryPayload;
   private int m_writeStep;     // writes reached in the current try
   private int m_writesDone;    // writes kept without a transaction; a retry skips them

   public CookedDataMcMsg() : base( 240 )
   {
   }

   /// <summary>
   /// Field order here is the wire order; after the header, each section is a count followed by
   /// that many items. A failure in any read is logged and rethrown, leaving the fields read so far
   /// set. The stopwatch times only the read; ProcessAsync restarts it later.
   /// </summary>
   protected override void DeserializePayload( DratavoStreamReader reader )
   {
      m_deserializeTime = Stopwatch.StartNew();
      long position = reader.BaseStream.Position;

      try
      {
         m_cookerVersion = reader.ReadByte();
         m_agentVersion = reader.ReadInt64();
         m_deviceId = reader.ReadDratavoString();
         m_deviceTime = reader.ReadDratavoString();
         m_clientOffset = reader.ReadInt16();
         m_firmwareVersion = reader.ReadUInt32();
         m_timeStart = reader.ReadInt64();
         m_timeEnd = reader.ReadInt64();
         m_phoneNumber = reader.ReadDratavoString();

         // Example with agent version 255000000: device data and legacy battery data are read,
         // legacy app data is read but discarded, the unlisted-app section is not read, legacy app
         // events are read, and locations use the current reader because the version is above
         // 250000000.
         m_deviceData = Deserialize( reader, DeviceData.Deserialize, CookedDataType.DeviceData );
         m_batteryData = Deserialize<SmartBatteryData>( reader, m_agentVersion >= 261000000 ? SmartBatteryData.Deserialize : SmartBatteryData.DeserializeLegacy, CookedDataType.BatteryData );
         m_appData = Deserialize<AppData>( reader, m_agentVersion >= 260000000 ? AppData.Deserialize : AppData.DeserializeLegacy, CookedDataType.AppData );
         // minAgentVersion is exclusive, so this section is read only above 260000000; exactly
         // 260000000 skips it without consuming any bytes.
         m_appAddedRemoved = Deserialize<AppUnlistedData>( reader,
            m_agentVersion >= 261000000 ? AppUnlistedData.Deserialize : AppUnlistedData.DeserializeLegacy,
            CookedDataType.AppData,
            minAgentVersion: 260000000 );
         m_appEvent = DeserializeLegacyAppEvents( reader );

         m_locations = Deserialize<Location>( reader, m_agentVersion > 250000000 ? Location.Deserialize : Location.DeserializeLegacy, CookedDataType.Location );
         m_wifiInfo = Deserialize( reader, WifiInfo.Deserialize, CookedDataType.Wifi, minAgentVersion: 250000000 );
         m_wifi = Deserialize( reader, Wifi.Deserialize, CookedDataType.Wifi, minAgentVersion: 250000000 );

         // osId 1 gates these sections on the device's OsId from DeviceContextManager; for a
         // device with another OsId, or none found, the section is not read at all.
         m_webAppData = Deserialize( reader, WebAppData.Deserialize, CookedDataType.WebAppData, minAgentVersion: 250000000, osId: 1 );
         m_webAppErrors = Deserialize( reader, WebAppError.Deserialize, CookedDataType.WebAppData, minAgentVersion: 250000000, osId: 1 );
         m_mabsData = Deserialize( reader, MabsData.Deserialize, CookedDataType.MabsData, minAgentVersion: 261000000, osId: 1 );
      }
      catch( Exception ex )
      {
         s_logger.LogError( ex, $"Error Deserializing Data." );
         throw;
      }

      m_deserializeTime.Stop();
      // Payload size is the distance the stream moved during the read.
      m_payloadSize = (int)( reader.BaseStream.Position - position );
      s_logger.LogInformation( "{Connection}: CookedDataMcMsg: Deserialized {PayloadSize} bytes in {ElapsedMilliseconds} ms",
         Connection,
         m_payloadSize,
         m_deserializeTime.ElapsedMilliseconds );
   }

   /// <summary>
   /// From agent version 260000000 on, the section is absent and nothing is read. Before that,
   /// events are grouped by time: a group count, then per group a start time and a count of events
   /// sharing it. Example: 2 groups with 3 and 1 events read 2 times and yield 4 events.
   /// </summary>
   private AppEvent[] DeserializeLegacyAppEvents( DratavoStreamReader reader )
   {
      if( m_agentVersion >= 260000000 )
      {
         return [];
      }

      int iEntries = ReadCount( reader );
      var items = new List<AppEvent>();

      for( int i = 0; i < iEntries; i++ )
      {
         long timeStart = reader.ReadInt64();
         int sameTimeRecords = ReadCount( reader );
         for( int j = 0; j < sameTimeRecords; j++ )
         {
            items.Add( AppEvent.Deserialize( reader, timeStart ) );
         }
      }

      return items.ToArray();
   }

   /// <summary>
   /// A negative count throws InvalidDataException; otherwise the loops would run zero times and
   /// the following reads would start at the wrong position.
   /// </summary>
   private static int ReadCount( DratavoStreamReader reader )
   {
      int count = reader.ReadInt32();
      if( count < 0 )
      {
         throw new InvalidDataException( $"Invalid item count {count}" );
      }

      return count;
   }

   /// <summary>
   /// Checks the OS filter first, then the exclusive version minimum; either one returns an empty
   /// array without touching the stream. Otherwise it reads a count and that many items with
   /// factory.
   /// </summary>
   private T[] Deserialize<T>(
      DratavoStreamReader reader,
      Func<DratavoStreamReader, T> factory,
      CookedDataType type,
      long? minAgentVersion = null,
      int? osId = null )
   {
      if( osId.HasValue && DeviceContextManager.FromDeviceId( m_deviceId )?.OsId != osId )
      {
         return [];
      }

      if( minAgentVersion.HasValue && ( m_agentVersion <= minAgentVersion ) )
      {
         return [];
      }

      int iItems = ReadCount( reader );
      var list = new List<T>();
      for( int i = 0; i < iItems; i++ )
      {
         list.Add( factory( reader ) );
      }
      var arr = list.ToArray();

      // Legacy app data (below 260000000) is still read so the stream stays aligned, then
      // discarded.
      if( ( type == CookedDataType.AppData ) && ( m_agentVersion < 260000000 ) )
      {
         return [];
      }

      return arr;
   }


   /// <summary>
   /// Reply body; the msisdn field is present only for agent versions above 10100191, so older
   /// agents get a shorter reply.
   /// </summary>
   protected override void SerializePayload( DratavoStreamWriter writer )
   {
      writer.Write( m_cookerVersion );
      writer.Write( m_acknowledgeStatus );
      writer.Write( m_deviceTime );
      writer.Write( m_timezone );
      if( m_agentVersion > 10100191 )
      {
         writer.Write( m_msisdn );
      }
   }

   public override async Task ProcessAsync()
   {
      m_timezone = "";

      if( m_phoneNumber != "" )
      {
         // A non-empty phone number sets m_msisdn to 2; otherwise it keeps its current value.
         m_msisdn = 2;
      }

      // This path acknowledges with status 2 and sends the reply without touching the database.
      if( m_oldMessage )
      {
         s_logger.LogInformation( "Old data for [{DeviceId}], skipping insert.", m_deviceId );
         m_acknowledgeStatus = 2;
         Connection.SendReply( this );
         return;
      }

      // The pass is held until the method returns, across all retries and delays.
      using var pass = await MessageThrottler.WaitAsync();

      // The stopwatch is reused as the processing timer, and PrepareExecuteNonQueryAsync measures
      // query time from its Elapsed, so this restart must come before any write.
      m_deserializeTime = Stopwatch.StartNew();
      m_queryTime = TimeSpan.Zero;
      m_queryPayload = 0;
      // Set before writing because SerializePayload reads it when SendReply runs after a
      // successful write.
      m_acknowledgeStatus = 2;  // if no exception happens

      int nRepeatCount = 0;
      while( true )
      {

         // Each try gets a new connection. After a SqlException the pool is cleared so the next
         // try does not reuse a pooled connection. Only SqlException is retried; any other
         // exception leaves at once. The third failure rethrows, and no reply is sent.
         using( var conn = new SqlConnection( s_sqlConnectionString.Value ) )
         {
            try
            {
               s_logger.LogInformation( "{Connection}: WriteDB: Try {RepeatCount}", Connection, nRepeatCount );
               await conn.OpenAsync().ConfigureTaskScheduler();
               await WriteDBAsync( conn ).ConfigureTaskScheduler();
               Connection.SendReply( this );
               break;
            }
            catch( SqlException ex )
            {
               s_logger.LogError( ex, "{Connection}: Error in WriteDB: Try {RepeatCount}", Connection, nRepeatCount );
               conn.Close();
               SqlConnection.ClearPool( conn );
               if( ++nRepeatCount >= 3 )
               {
                  throw;
               }
            }
            // Reached only after a failed try, because success breaks first; the one-second pause
            // runs before the connection is disposed.
            await Task.Delay( 1000 ).ConfigureTaskScheduler();
         }

      }

      m_deserializeTime.Stop();
      if( UseBulkCopy )
      {
         s_logger.LogInformation( "{Connection}: CookedDataMcMsg: Processed {PayloadSize} bytes in {ElapsedTime}",
            Connection,
            m_payloadSize,
            m_deserializeTime.Elapsed );
      }
      else
      {
         s_logger.LogInformation( "{Connection}: CookedDataMcMsg: Processed {PayloadSize} bytes in {ElapsedTime}, SQL: {PayloadSizeForDB} bytes in {TimeForDB}",
            Connection,
            m_payloadSize,
            m_deserializeTime.Elapsed,
            m_queryPayload,
            m_queryTime );
      }
   }

   private async Task WriteDBAsync( SqlConnection conn )
   {
      // Rows kept from an earlier try refer to its message ids, so those ids stay.
      m_writeStep = 0;
      if( m_writesDone == 0 )
      {
         m_messages.Clear();
      }

      // Example: m_timeStart 0 and m_timeEnd 7,200,000 give slots 0 and 3,600,000; an end not past
      // the start gives no slots. TryAdd keeps any Guid already present, so ids from an earlier
      // try survive.
      for( long i = m_timeStart; i < m_timeEnd; i += yieldTimeSpan )
      {
         m_messages.TryAdd( i, Guid.NewGuid() );
      }

      // Wifi info start times get their own message ids, so those rows find an id even off the
      // hourly grid.
      foreach( var item in m_wifiInfo! )
      {
         m_messages.TryAdd( item.TimeStart, Guid.NewGuid() );
      }

      if( UseBulkCopy )
      {
         SqlTransaction? transaction = null;
         if( UseTransaction )
         {
            var trs = await conn.BeginTransactionAsync();
            transaction = (SqlTransaction?)trs;
         }

         try
         {
            // Data tables go first and the message table last. Only locations pass generateIds; a
            // location time without a slot gets a fresh Guid that is not added to m_messages.
            await InsertViaBulkCopyAsync( conn, m_appData!, transaction );
            await InsertViaBulkCopyAsync( conn, m_locations!, transaction, generateIds: true );
            await InsertViaBulkCopyAsync( conn, m_deviceData!, transaction );
            await InsertViaBulkCopyAsync( conn, m_appAddedRemoved!, transaction );
            await InsertViaBulkCopyAsync( conn, m_batteryData!, transaction );
            await InsertViaBulkCopyAsync( conn, m_wifiInfo!, transaction );
            await InsertViaBulkCopyAsync( conn, m_wifi!, transaction );
            await InsertViaBulkCopyAsync( conn, m_webAppData!, transaction );
            await InsertViaBulkCopyAsync( conn, m_webAppErrors!, transaction );
            await InsertViaBulkCopyAsync( conn, m_mabsData!, transaction );

            using var messageTable = new DataTable( "cook_Message" );

            foreach( DataColumn c in s_messageColumns )
            {
               messageTable.Columns.Add( c.ColumnName, c.DataType );
            }

            foreach( var kv in m_messages )
            {
               messageTable.Rows.Add(
                  kv.Value,                                               // MessageId
                  m_deviceId,                                             // McDeviceId
                  TimeConverter.UnixTimeStampToDateTime( kv.Key ),        // StartTime
                  m_clientOffset,                                         // DeviceTimeZoneOffset
                  DateTime.UtcNow,                                        // ArrivedAt
                  m_agentVersion );                                       // AgentVersion
            }

            using var bulkCopy = new SqlBulkCopy( conn, SqlBulkCopyOptions.Default, transaction );
            bulkCopy.DestinationTableName = messageTable.TableName;

            foreach( DataColumn c in messageTable.Columns )         // explicit mapping
            {
               bulkCopy.ColumnMappings.Add( c.ColumnName, c.ColumnName );
            }

            await bulkCopy.WriteToServerAsync( messageTable );

            if( transaction != null )
            {
               await transaction.CommitAsync();
            }
         }
         finally
         {
            // Disposing a transaction that was not committed rolls it back, so a failure undoes
            // every write of this try.
            if( transaction != null )
            {
               await transaction.DisposeAsync();
            }
         }
      }
      else
      {
         // One StringBuilder is shared by every statement of this try; each use clears it first.
         var sb = new StringBuilder();
         await PrepareExecuteNonQueryAsync( m_appData!, conn, sb );
         await PrepareExecuteNonQueryAsync( m_locations!, conn, sb, generateIds: true );
         await PrepareExecuteNonQueryAsync( m_deviceData!, conn, sb );
         await PrepareExecuteNonQueryAsync( m_appAddedRemoved!, conn, sb );
         await PrepareExecuteNonQueryAsync( m_batteryData!, conn, sb );
         await PrepareExecuteNonQueryAsync( m_wifiInfo!, conn, sb );
         await PrepareExecuteNonQueryAsync( m_wifi!, conn, sb );
         await PrepareExecuteNonQueryAsync( m_webAppData!, conn, sb );
         await PrepareExecuteNonQueryAsync( m_webAppErrors!, conn, sb );
         await PrepareExecuteNonQueryAsync( m_mabsData!, conn, sb );
         await InsertMessagesAsync( conn, sb );
      }
   }

   /// <summary>
   /// An empty array executes nothing and uses no write step. Statements are produced lazily, so
   /// each is built in sb only after the previous one has run.
   /// </summary>
   private async Task PrepareExecuteNonQueryAsync<T>(
      T[] data,
      SqlConnection conn,
      StringBuilder sb,
      bool generateIds = false ) where T : ICookedData
   {
      if( data.Length == 0 )
      {
         return;
      }

      var batchInserts = SqlHelper.GetBatchInserts(
         sb,
         data,
         m_timeStart,
         m_messages,
         generateIds );

      foreach( var sqlInsert in batchInserts )
      {
         await PrepareExecuteNonQueryAsync( conn, sqlInsert ).ConfigureTaskScheduler();
      }
   }

   internal static class SqlHelper
   {
      /// <summary>
      /// Splits data into batches of nSize and yields one multi-row INSERT per batch. Example:
      /// 1,234 items with nSize 500 give batches of 500, 500 and 234 at offsets 0, 500 and 1000.
      /// </summary>
      public static IEnumerable<string> GetBatchInserts<T>(
         StringBuilder sb,
         T[] data,
         long timeStart,
         IReadOnlyDictionary<long, Guid> messages,
         bool generateIds = false,
         int nSize = 500 )
         where T : ICookedData
      {
         if( data.Length == 0 )
         {
            yield break;
         }

         int nOffset = 0;

         while( nOffset < data.Length )
         {
            int batchSize = Math.Min( nSize, data.Length - nOffset );

            if( TryGetBatchInsert(
                  sb,
                  new ReadOnlySpan<T>( data, nOffset, batchSize ),
                  timeStart,
                  messages,
                  generateIds,
                  out string? batchInsert ) )
            {
               yield return batchInsert;
            }

            nOffset += nSize;
         }
      }

      /// <summary>
      /// The first item supplies the INSERT prefix for the whole batch, so every item must share
      /// its table and column list. Each item looks up the message Guid of its time; a missing time
      /// throws unless generateIds is set, in which case the item gets a new Guid that is not
      /// stored in messages.
      /// </summary>
      private static bool TryGetBatchInsert<T>(
         StringBuilder sb,
         ReadOnlySpan<T> batch,
         long timeStart,
         IReadOnlyDictionary<long, Guid> messages,
         bool generateIds,
         [NotNullWhen( true )] out string? sqlStatement )
         where T : ICookedData
      {
         if( batch.Length == 0 )
         {
            sqlStatement = null;
            return false;
         }

         var first = batch[ 0 ];
         sb.Clear();
         first.AppendInsertStatement( sb );
         sb.Append( " values " );

         for( int i = 0; i < batch.Length; i++ )
         {
            var item = batch[ i ];
            long time = item.GetTime( timeStart );
            if( !messages.TryGetValue( time, out var id ) )
            {
               if( !generateIds )
               {
                  throw new InvalidOperationException( $"No value found for reading time {time}" );
               }

               id = Guid.NewGuid();
            }

            sb.Append( '(' );
            item.AppendValue( sb, id );
            sb.Append( ')' );

            // Rows are comma-separated, with no comma after the last one.
            if( i != ( batch.Length - 1 ) )
            {
               sb.Append( ',' );
            }
         }

         // The string is copied out here because the next batch clears sb.
         sqlStatement = sb.ToString();
         return true;
      }
   }

   /// <summary>
   /// Builds a DataTable from the first item's TableName and Columns and adds one row per item with
   /// its message Guid, resolved as in TryGetBatchInsert. An empty sequence writes nothing and uses
   /// no write step.
   /// </summary>
   private async Task InsertViaBulkCopyAsync<T>( SqlConnection connection, IEnumerable<T> bulk, SqlTransaction? transaction = null, bool generateIds = false ) where T : ICookedData
   {
      ArgumentNullException.ThrowIfNull( connection, nameof( connection ) );
      ArgumentNullException.ThrowIfNull( bulk, nameof( bulk ) );

      DataTable? dataTable = null;

      foreach( var item in bulk )
      {
         if( dataTable == null )
         {
            // Create and configure the destination table just once.
            dataTable = new DataTable( item.TableName );
            foreach( DataColumn dataColumn in item.Columns )
            {
               dataTable.Columns.Add( dataColumn.ColumnName, dataColumn.DataType );
            }
         }

         // Add the items.
         long time = item.GetTime( m_timeStart );
         if( !m_messages.TryGetValue( time, out var id ) )
         {
            if( !generateIds )
            {
               throw new InvalidOperationException( $"No message id found for reading time {time}" );
            }

            id = Guid.NewGuid();
         }

         item.AddToTable( dataTable!, id );
      }

      if( dataTable != null )
      {
         using( dataTable )
         using( var bulkCopy = new SqlBulkCopy( connection, SqlBulkCopyOptions.Default, transaction ) )
         {
            // Each non-empty array counts as one write step; the first m_writesDone steps were
            // kept by an earlier try and are skipped.
            if( m_writeStep++ < m_writesDone )
            {
               return;
            }

            bulkCopy.DestinationTableName = dataTable.TableName;

            foreach( DataColumn dataColumn in dataTable.Columns )
            {
               bulkCopy.ColumnMappings.Add( dataColumn.ColumnName, dataColumn.ColumnName );
            }

            await bulkCopy.WriteToServerAsync( dataTable );
            // Inside a transaction the write is not kept until commit, so the counter stays and a
            // retry redoes it.
            if( transaction == null )
            {
               m_writesDone = m_writeStep;
            }
         }
      }
   }

   /// <summary>
   /// Writes all message rows as one INSERT built as text. Single quotes in the device id are
   /// doubled for the SQL literal. Times use the round-trip "o" format with the invariant culture,
   /// and the other values use en-US formatting; ArrivedAt is taken per row when the statement is
   /// built.
   /// </summary>
   private async Task InsertMessagesAsync( SqlConnection conn, StringBuilder sb )
   {
      // With no slots and no wifi info there are no rows, and the step counter is not advanced.
      if( m_messages.Count == 0 )
      {
         return;
      }

      sb.Clear();
      sb.Append( MessageStg.SQL_STMT );
      sb.Append( " values " );

      string? deviceId = m_deviceId?.Replace( "'", "''" );

      foreach( var kv in m_messages )
      {
         var id = kv.Value;                                              // Guid
         var time = TimeConverter.UnixTimeStampToDateTime( kv.Key );     // DateTime
         sb.Append( s_culture, $"('{id}','{deviceId}','{time.ToString( "o", CultureInfo.InvariantCulture )}',{m_clientOffset},'{DateTime.UtcNow.ToString( "o", CultureInfo.InvariantCulture )}',{m_agentVersion})," );
      }

      // Drops the comma that follows the last row.
      sb.Remove( sb.Length - 1, 1 );

      await PrepareExecuteNonQueryAsync( conn, sb.ToString() );
   }

   /// <summary>
   /// Shared execution point of the text path. Each call is one write step; steps below
   /// m_writesDone ran in an earlier try and return at once. On success the step is recorded as
   /// done, and the elapsed time and statement length are added to the figures ProcessAsync logs.
   /// Failures are logged with the full statement and rethrown, so a SqlException reaches the retry
   /// loop.
   /// </summary>
   private async Task PrepareExecuteNonQueryAsync( SqlConnection conn, string sqlInsert )
   {
      if( m_writeStep++ < m_writesDone )
      {
         return;
      }

      try
      {
         TimeSpan currentTime = m_deserializeTime!.Elapsed;

         await using( var cmd = new SqlCommand( sqlInsert, conn ) )
         {
            s_logger.LogInformation( "{Connection}: Executing SQL: {SqlInsert}", Connection, sqlInsert );
            await cmd.ExecuteNonQueryAsync().ConfigureTaskScheduler();
         }
         m_writesDone = m_writeStep;

         m_queryTime += m_deserializeTime.Elapsed - currentTime;
         m_queryPayload += sqlInsert.Length;
      }
      catch( Exception ex )
      {
         s_logger.LogError( ex, "{Connection}: Failed to insert data: {Data}", Connection, sqlInsert );
         throw;
      }
   }

   /// <summary>
   /// Bit-style values; Deserialize compares the type only with AppData, and the other members are
   /// just passed along.
   /// </summary>
   private enum CookedDataType
   {
      DeviceData = 0b0000001,
      BatteryData = 0b0000010,
      AppData = 0b0000100,
      Location = 0b0001000,
      Wifi = 0b0010000,
      WebAppData = 0b0100000,
      MabsData = 0b1000000,
   }

   /// <summary>
   /// Device id as read from the payload header.
   /// </summary>
   public string DeviceId => m_deviceId;
}
