/*
 * Looks up a national's form template id in the FormTemplateMappings table, opening a new SQLite
 * connection on each call.
 */
using BH.Signup.Core.Domain;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;

namespace BH.Signup.Core.Services
{
    public class DefaultFormTemplateClientMapService : IFormTemplateClientMapService
    {
        public DefaultFormTemplateClientMapService(IOptions<DataConnectionSettings> dataConnectionSettings)
        {
            ConnectionString = dataConnectionSettings.Value.ConnectionString;
        }

        public string ConnectionString { get; private set; }

        public async Task<int> GetFormTemplateIDForNationalID(int natID)
        {
            using (var connection = new SqliteConnection(ConnectionString))
            {
                await connection.OpenAsync();
                var command = connection.CreateCommand();
                command.CommandText = "SELECT FormTemplateID FROM FormTemplateMappings WHERE NationalID = $natID";
                command.Parameters.AddWithValue("$natID", natID);
                // ExecuteScalarAsync gives null when no row matches, and Convert.ToInt32(null) is
                // 0, so an unmapped national yields 0. When several rows match, the first row's
                // value is used.
                return Convert.ToInt32(await command.ExecuteScalarAsync());
            }
        }
    }
}
