using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Linq;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DorriRo.Framework.SelfHost.Configuration
{
    public static class DataProtectionExtensions
    {
        /// <summary>
        /// Keeps the data protection keys (which protect the anti-forgery tokens) in the account database,
        /// so every host and service of the product shares them.
        /// </summary>
        public static IDataProtectionBuilder AddDorriRoDataProtection(this IServiceCollection services, IMemoryCache memoryCache, string connectionString)
        {
            ArgumentNullException.ThrowIfNull(services);
            var repository = new DatabaseXmlRepository(memoryCache ?? throw new ArgumentNullException(nameof(memoryCache)), connectionString ?? throw new ArgumentNullException(nameof(connectionString)));

            var builder = services.AddDataProtection().SetApplicationName("DorriRo");
            services.Configure<KeyManagementOptions>(options => options.XmlRepository = repository);
            return builder;
        }

        /// <summary>
        /// The keys, read through im_GetDataProtectionKeys and cached for a minute, written through im_AddDataProtectionKey.
        /// </summary>
        private sealed class DatabaseXmlRepository : IXmlRepository
        {
            private const string CacheKey = "DorriRoDataProtectionKeys";

            public DatabaseXmlRepository(IMemoryCache memoryCache, string connectionString)
            {
                MemoryCache = memoryCache;
                ConnectionString = connectionString;
            }

            private IMemoryCache MemoryCache { get; }

            private string ConnectionString { get; }

            public IReadOnlyCollection<XElement> GetAllElements()
            {
                return MemoryCache.GetOrCreate(CacheKey, entry =>
                {
                    entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(1);
                    using var connection = new SqlConnection(ConnectionString);
                    connection.Open();
                    using var command = connection.CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetDataProtectionKeys";
                    var elements = new List<XElement>();
                    using (var reader = command.ExecuteReader())
                    {
                        var xml = reader.GetOrdinal("Xml");
                        while (reader.Read())
                        {
                            elements.Add(XElement.Parse(reader.GetString(xml)));
                        }
                    }

                    return (IReadOnlyCollection<XElement>)elements.AsReadOnly();
                });
            }

            public void StoreElement(XElement element, string friendlyName)
            {
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using var command = connection.CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_AddDataProtectionKey";
                    command.Parameters.Add(new SqlParameter("@friendlyName", SqlDbType.NVarChar) { Value = (object)friendlyName ?? DBNull.Value });
                    command.Parameters.Add(new SqlParameter("@xml", SqlDbType.NVarChar) { Value = element.ToString(SaveOptions.DisableFormatting) });
                    command.ExecuteNonQuery();
                }

                MemoryCache.Remove(CacheKey);
            }
        }
    }
}
