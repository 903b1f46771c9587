/*
 * Lists the database's tables and dumps one table's rows as a single JSON array string. GetRecords
 * accepts only names that GetTables returns, then Generate builds a SELECT from the entity type
 * whose name matches the table. Every failure yields an empty string rather than an exception.
 */
using Application.Abstractions;
using Domain.Abstractions;
using Infrastructure.Database;
using Microsoft.EntityFrameworkCore;
using System.Data;
using System.Reflection;
using System.Text;

namespace Infrastructure.Database.Repositories
{
    internal sealed class UnsafeRepository : IUnsafeRepository
    {
        private readonly DorriRoDbContext _context;

        public UnsafeRepository(DorriRoDbContext context)
        {
            _context = context;
        }

        public async Task<List<string>> GetTables()
        {

            List<string> result;

            try
            {
                result = await _context.Database
                             .SqlQueryRaw<string>("SELECT name FROM sqlite_master WHERE type = 'table'")
                             .ToListAsync();
            }
            catch (Exception ex)
            {
                result = new List<string>();
            }

            // Names starting with an underscore are left out and the rest are sorted. A failed
            // query gives an empty list here.
            return result.Where(x => !x.StartsWith('_'))
                .OrderBy(x => x)
                .ToList();
        }

        public async Task<string> GetRecords(string tableName)
        {
            var tables = await GetTables();

            if (!tables.Contains(tableName))
                return "";

            var sql = Generate(tableName);

            if (sql == null)
                return "";

            string output;
            try
            {
                output = (await _context.Database
                                  .SqlQueryRaw<string>(sql)
                                  .ToListAsync())
                                  .FirstOrDefault() ?? "";
            }
            catch (Exception ex)
            {
                output = "";
            }

            return output;
        }

        //Generate dynamically at runtime
        private static string? Generate(string table)
        {
            var baseType = typeof(BaseAuditableEntity);

            // The table name loses its last three characters, and the first derived type whose
            // name contains the rest is used. For example, "ConfigEntities" becomes "ConfigEntit",
            // which a type named ConfigEntity contains.
            var matchType = baseType.Assembly.GetTypes()
                .Where(t => baseType.IsAssignableFrom(t) && t != baseType)
                .FirstOrDefault(x => x.Name.Contains(table.Substring(0, table.Length - 3)));

            if (matchType == null)
                return null;

            var sb = new StringBuilder();

            // json_object builds one object per row, and json_group_array folds them into a single
            // array. The query therefore returns one text value, with the dates shown in local
            // time.
            sb.Append("SELECT json_group_array(json_object('Id', cast(Id as TEXT), 'CreatedAt', cast((datetime(CreatedAt, 'localtime')) as TEXT), 'UpdatedAt', cast((datetime(UpdatedAt, 'localtime')) as TEXT),");

            foreach (var prop in matchType.GetProperties())
            {
                if (prop.Name is "Id" or "CreatedAt" or "UpdatedAt")
                    continue;

                // Every public property, inherited ones included, is read as a column cast to
                // TEXT. A property with no matching column makes the query fail, and GetRecords
                // then returns "".
                sb.Append($"'{prop.Name}', cast({prop.Name} as TEXT),");
            }

            sb.Remove(sb.Length - 1, 1); // remove last comma

            sb.Append($")) AS json_output FROM {table};");

            return sb.ToString();
        }
    }
}
