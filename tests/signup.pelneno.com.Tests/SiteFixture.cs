/*
 * Sets up everything the site needs for integration tests, in order. It creates a fresh SQLite
 * file from schema.sql plus seed rows, starts the IdentityApi assembly in-process on a free
 * loopback port, and waits until that port accepts connections. Only then does it build a
 * Production TestServer whose database and Identity settings are overridden to point at both. The
 * tests reuse its Client for requests and its ConnectionString, through Scalar, to inspect stored
 * rows.
 */
using BH.API.Identity.Client.NetCore;
using BH.Signup.Core.Domain;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace signup.pelneno.com.Tests
{
    /// <summary>
    /// The site on a TestServer with a temporary database made from src/schema.sql, holding the
    /// national "Poland" (12) with form template 5 and its group "Warsaw" (34), and the Identity API
    /// stand-in on a free loopback port.
    /// </summary>
    public class SiteFixture
    {
        /// <summary>
        /// Five levels up from the test output folder reaches the repository root, assuming the
        /// usual bin/configuration/framework layout; src is then appended.
        /// </summary>
        public static readonly string SrcPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src"));

        public SiteFixture()
        {
            // A GUID file name gives every fixture instance its own empty database.
            ConnectionString = "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            using (var connection = new SqliteConnection(ConnectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // The schema and seed inserts run as one multi-statement command; $natID is bound
                // once and used in both tables.
                command.CommandText = File.ReadAllText(Path.Combine(SrcPath, "schema.sql"))
                    + "INSERT INTO UrlMappings VALUES ($natMap, $natID), ($groupMap, $groupID); INSERT INTO FormTemplateMappings VALUES ($natID, $formTemplateID);";
                command.Parameters.AddWithValue("$natMap", "Poland");
                command.Parameters.AddWithValue("$natID", 12);
                command.Parameters.AddWithValue("$groupMap", "Warsaw");
                command.Parameters.AddWithValue("$groupID", 34);
                command.Parameters.AddWithValue("$formTemplateID", 5);
                command.ExecuteNonQuery();
            }

            // Port 0 makes the OS choose a free port. The listener is stopped so the Identity app
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var identityUrl = "http://127.0.0.1:" + port;
            listener.Stop();
            // The entry point runs on a thread-pool thread because its app.Run blocks; "--urls"
            // tells it where to listen.
            Task.Run(() => Assembly.Load("IdentityApi").EntryPoint.Invoke(null, new object[] { new[] { "--urls", identityUrl } }));
            // Retries every 100 ms. Once tries reaches 100 the filter stops catching, so the next
            // failed connect propagates and the fixture fails after roughly ten seconds.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    using (var probe = new TcpClient())
                    {
                        probe.Connect(IPAddress.Loopback, port);
                    }
                    break;
                }
                catch (SocketException) when (tries < 100)
                {
                    Thread.Sleep(100);
                }
            }

            // PostConfigure runs after the site's own configuration binding, so these values win
            // over anything in appsettings.
            Client = new TestServer(Site("Production").ConfigureServices(services =>
            {
                services.PostConfigure<DataConnectionSettings>(o => o.ConnectionString = ConnectionString);
                services.PostConfigure<IdentityProxySettings>(o => o.BaseUrl = identityUrl);
            })).CreateClient();
        }

        public string ConnectionString { get; private set; }
        public HttpClient Client { get; private set; }

        /// <summary>
        /// The site as Program builds it, in the given environment.
        /// </summary>
        public static IWebHostBuilder Site(string environment)
        {
            // Using src as the content root lets the site find its views, settings and static
            // files rather than looking in the test output.
            return WebHost.CreateDefaultBuilder().UseEnvironment(environment).UseContentRoot(SrcPath).UseStartup<Startup>();
        }

        /// <summary>
        /// Builds an unsigned token with the four claims the site compares. A negative minutes
        /// value yields a token that has already expired.
        /// </summary>
        public static string Token(string natID, string groupID, string userID, string userType, int minutes)
        {
            var claims = new[] { new Claim("natid", natID), new Claim("chapid", groupID), new Claim("userid", userID), new Claim("usertype", userType) };
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: claims, expires: DateTime.UtcNow.AddMinutes(minutes)));
        }

        /// <summary>
        /// GETs the url and follows its redirects; returns the last page.
        /// </summary>
        public async Task<string> Follow(string url)
        {
            var response = await Client.GetAsync(url);
            // Only 302 Found is followed; any other status, including other 3xx codes, returns its
            // own body.
            while (response.StatusCode == HttpStatusCode.Redirect)
            {
                response = await Client.GetAsync(response.Headers.Location);
            }
            return await response.Content.ReadAsStringAsync();
        }

        public long Scalar(string sql)
        {
            using (var connection = new SqliteConnection(ConnectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                // COUNT and MAX results are returned as long.
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }
    }
}
