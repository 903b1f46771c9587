/*
 * Contract for a data record that names its table and columns and writes itself into a DataTable
 * or into insert statement text.
 */
using System;
using System.Data;
using System.Text;

namespace Ida.Server.InsightDB.Interfaces
{
    interface ICookedData
    {
        long GetTime(long startTime);
        string TableName { get; }
        DataColumn[] Columns { get; }
        void AddToTable(DataTable table, Guid messageId);
        void AppendInsertStatement(StringBuilder sb);
        void AppendValue(StringBuilder sb, Guid messageId);
    }
}
