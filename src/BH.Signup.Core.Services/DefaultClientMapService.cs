/*
 * Resolves a national's and a group's url map names to client ids with one SQLite query. Each call
 * opens its own connection from the connection string read at construction.
 */
using BH.Signup.Core.Domain;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BH.Signup.Core.Services
{
    public class DefaultClientMapService : IClientMappingsService
    {
        public DefaultClientMapService(IOptions<DataConnectionSettings> dataConnectionSettings)
        {
            ConnectionString = dataConnectionSettings.Value.ConnectionString;
        }

        public string ConnectionString { get; private set; }

        public async Task<Dictionary<string, int>> GetUrlMappingValues(string natMap, string groupMap)
        {
            var mappings = new Dictionary<string, int>();
            using (var connection = new SqliteConnection(ConnectionString))
            {
                await connection.OpenAsync();
                var command = connection.CreateCommand();
                // IN fetches both names in one round trip. A name with no row is simply absent
                // from the result.
                command.CommandText = "SELECT MapName, ClientID FROM UrlMappings WHERE MapName IN ($natMap, $groupMap)";
                command.Parameters.AddWithValue("$natMap", natMap);
                command.Parameters.AddWithValue("$groupMap", groupMap);
                using (var reader = await command.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        // Keys are lower-cased, so a stored "Poland" is keyed as "poland". The
                        // indexer is used rather than Add, so a later row whose name lower-cases
                        // to the same key overwrites the earlier one instead of throwing.
                        mappings[reader.GetString(0).ToLower()] = reader.GetInt32(1);
                    }
                }
            }
            return mappings;
        }
    }
}
