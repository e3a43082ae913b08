/*
 * Stores runtime error records in the SQLite database and returns each new row's id. The
 * connection string is read once at construction, and each call opens its own connection.
 */
using BH.Signup.Core.Domain;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;

namespace BH.Signup.Core.Repositories
{
    public class RuntimeErrorRepository : ILogRepository
    {
        public RuntimeErrorRepository(IOptions<DataConnectionSettings> dataConnectionSettings)
        {
            ConnectionString = dataConnectionSettings.Value.ConnectionString;
        }

        public string ConnectionString { get; private set; }

        /// <summary>
        /// Inserts one RuntimeErrors row.
        /// </summary>
        public async Task<int> Log(LogRequest request)
        {
            using (var connection = new SqliteConnection(ConnectionString))
            {
                await connection.OpenAsync();
                var command = connection.CreateCommand();
                // The insert and the rowid query run as one batch on the same connection, so the
                // id returned belongs to the row just inserted.
                command.CommandText = "INSERT INTO RuntimeErrors (Exception, Comment, Method, Path, UserID) VALUES ($exception, $comment, $method, $path, $userID); SELECT last_insert_rowid();";
                // The exception is stored as its full ToString text; null values are sent as
                // DBNull so the column gets SQL NULL.
                command.Parameters.AddWithValue("$exception", (object)request.Exception?.ToString() ?? DBNull.Value);
                command.Parameters.AddWithValue("$comment", (object)request.Comment ?? DBNull.Value);
                // Stored as the declaring type and method name joined by a dot, such as
                // "Namespace.Class.Method".
                command.Parameters.AddWithValue("$method", request.Method == null ? DBNull.Value : request.Method.DeclaringType + "." + request.Method.Name);
                command.Parameters.AddWithValue("$path", (object)request.Path ?? DBNull.Value);
                command.Parameters.AddWithValue("$userID", request.UserID);
                // The rowid comes back as a 64-bit value and is narrowed to int here.
                return Convert.ToInt32(await command.ExecuteScalarAsync());
            }
        }
    }
}
