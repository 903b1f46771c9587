using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace Dratavo.DorriRo.Service.Insight.Core.SqlClient
{
    public class SqlBulkUploader<T>
    {
        #region Public Properties

        /// <summary>
        /// The internal store of entire data.
        /// </summary>
        public IList<T> InternalStore { get; set; }

        /// <summary>
        /// Destination table name.
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// Indicate the batch size to release connection to process other calls. 
        /// By default this will be 10000.
        /// </summary>
        public int CommitBatchSize { get; set; } = 10000;

        /// <summary>
        /// List of properties names which will not be included in the data table.
        /// </summary>
        public IEnumerable<string> excludedPropertyNames { get; set; } = new List<string>();

        /// <summary>
        /// Number of seconds for the operation to complete before it times out.
        /// </summary>
        public int BulkCopyTimeoutSeconds { get; set; } = 30;

        /// <summary>
        /// Currently open connection
        /// </summary>
        public SqlConnection Connection { get; set; }

        /// <summary>
        /// The transaction within which the bulk copy occurs.
        /// </summary>
        public SqlTransaction Transaction { get; set; }

        /// <summary>
        /// Defines the mapping between columns in the datasource and the destination.
        /// </summary>
        public Dictionary<string, string> ColumnMapping { get; set; }

        #endregion Pulic Properties


        #region Public Methods

        /// <summary>
        /// Transfers internal store in batches to sql table.
        /// </summary>
        public void Commit()
        {
            // Nothing is sent for an empty store; a null store throws here.
            if (InternalStore.Count > 0)
            {
                // Ceiling division: 25000 records with size 10000 gives 2 + 1 = 3 batches, the
                // last holding 5000.
                var batches = (InternalStore.Count / CommitBatchSize) + ((InternalStore.Count % CommitBatchSize == 0) ? 0 : 1);

                for (int start = 0; start < batches; start++)
                {
                    // Each batch is turned into its own table, so only one batch's rows sit in
                    // memory as a table at a time.
                    var dataTable = InternalStore.Skip(start * CommitBatchSize).Take(CommitBatchSize).ToDataTable(excludedPropertyNames);
                    BulkInsert(dataTable);
                }
            }
        }

        #endregion Public Methods



        #region Private Methods


        private void BulkInsert(System.Data.DataTable dt)
        {
            SqlConnection con;
            // Takes a table lock for the copy and enforces the destination's check constraints.
            var bulkCopyOptions = SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.CheckConstraints;

            // Without a caller transaction each batch commits on its own, so a failure leaves
            // earlier batches written.
            if (Transaction == null)
            {
                bulkCopyOptions |= SqlBulkCopyOptions.UseInternalTransaction;
                con = Connection;
            }
            else
            {
                // With a transaction the copy must run on that transaction's connection,
                // overriding Connection.
                con = Transaction.Connection;
            }

            using SqlBulkCopy bulkCopy =
                new SqlBulkCopy(
                    con,
                    bulkCopyOptions,
                    Transaction
                    )
                {
                    BulkCopyTimeout = BulkCopyTimeoutSeconds,
                    DestinationTableName = TableName
                };

            // ColumnMapping must be set; keys are source property names and values destination
            // column names.
            foreach (var cMap in ColumnMapping)
            {
                bulkCopy.ColumnMappings.Add(cMap.Key, cMap.Value);
            }

            bulkCopy.WriteToServer(dt);
        }

        #endregion Private Methods

    }
}
