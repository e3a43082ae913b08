/*
 * Exercises the site end to end through SiteFixture's shared server and checks the returned HTML
 * for the signup script or an error heading. One fixture is shared by the whole class, so its
 * database keeps RuntimeErrors rows from earlier tests. Assertions that depend on that table
 * therefore read it relative to those rows.
 */
using Microsoft.AspNetCore.TestHost;
using Microsoft.AspNetCore.WebUtilities;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace signup.pelneno.com.Tests
{
    public class SignupTests : IClassFixture<SiteFixture>
    {
        /// <summary>
        /// National "Poland", group "Warsaw" and form template 5 match the rows the fixture seeds.
        /// </summary>
        private const string FormRoute = "/Poland/group/Warsaw/form/5";

        public SignupTests(SiteFixture site)
        {
            Site = site;
        }

        public SiteFixture Site { get; private set; }

        [Fact]
        public async Task FormRouteWithValidTokenShowsSignupPage()
        {
            // The token's claims match query ids 12 and 34, with user id "0" and an empty user
            // type, and it expires in 20 minutes, so every check passes.
            var page = await Site.Follow($"{FormRoute}?NatID=12&GroupID=34&Jwt={SiteFixture.Token("12", "34", "0", "", 20)}");

            Assert.Contains("<script src=\"/dist/main.js\"></script>", page);
        }

        /// <summary>
        /// Each row changes one input from the passing case. A missing token expects 401.03, NatID
        /// 0 expects 400.01 and GroupID 0 expects 400.02. Claim mismatches expect 403.01 for natid,
        /// 403.02 for chapid, 403.03 for userid and 403.04 for usertype. A token that expired five
        /// minutes ago expects 401.02.
        /// </summary>
        [Theory]
        [InlineData(12, 34, null, "34", "0", "", 20, "401.03")]
        [InlineData(0, 34, "12", "34", "0", "", 20, "400.01")]
        [InlineData(12, 0, "12", "34", "0", "", 20, "400.02")]
        [InlineData(12, 34, "13", "34", "0", "", 20, "403.01")]
        [InlineData(12, 34, "12", "35", "0", "", 20, "403.02")]
        [InlineData(12, 34, "12", "34", "7", "", 20, "403.03")]
        [InlineData(12, 34, "12", "34", "0", "member", 20, "403.04")]
        [InlineData(12, 34, "12", "34", "0", "", -5, "401.02")]
        public async Task FormRouteRefusesWithErrorCode(int natID, int groupID, string tokenNatID, string tokenGroupID, string tokenUserID, string tokenUserType, int minutes, string errorCode)
        {
            // A null tokenNatID sends an empty Jwt value instead of a token.
            var jwt = tokenNatID == null ? "" : SiteFixture.Token(tokenNatID, tokenGroupID, tokenUserID, tokenUserType, minutes);

            var page = await Site.Follow($"{FormRoute}?NatID={natID}&GroupID={groupID}&Jwt={jwt}");

            Assert.Contains($"<h1>Error {errorCode}</h1>", page);
        }

        [Fact]
        public async Task TokenThatIsNotJwtShowsIdOfItsRuntimeError()
        {
            var page = await Site.Follow($"{FormRoute}?NatID=12&GroupID=34&Jwt=not-a-jwt");

            // MAX picks the newest matching row, because the shared database may already hold
            // malformed-token rows from other tests.
            var rteID = Site.Scalar("SELECT MAX(RTEID) FROM RuntimeErrors WHERE Exception LIKE '%SecurityTokenMalformedException%'");
            Assert.Contains($"Log id: {rteID}", page);
        }

        [Fact]
        public async Task ErrorPageShowsFieldsOfRedirectWithoutLogging()
        {
            // Counting first lets the test prove that opening the error page directly adds no
            // RuntimeErrors row.
            var rows = Site.Scalar("SELECT COUNT(*) FROM RuntimeErrors");

            // ErrorCode and ErrorMessage arrive as query values, the same way a redirect to this
            // page carries them.
            var page = await Site.Follow("/Errors/Error?ErrorCode=401.03&ErrorMessage=x");

            Assert.Contains("<h1>Error 401.03</h1>", page);
            Assert.Contains("<p>x</p>", page);
            Assert.DoesNotContain("Log id", page);
            Assert.Equal(rows, Site.Scalar("SELECT COUNT(*) FROM RuntimeErrors"));
        }

        [Fact]
        public async Task AnonymousLinkGetsTokenForMappedIdsAndLandsOnSignupPage()
        {
            // The mixed-case path must still resolve "poland" to 12 and "WARSAW" to 34, and the
            // redirect keeps the path as it was sent.
            var response = await Site.Client.GetAsync("/poland/group/WARSAW");

            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            var location = response.Headers.Location.OriginalString;
            Assert.StartsWith("/poland/group/WARSAW/form/5?", location);
            // ParseQuery accepts the leading '?', so the substring starts at it.
            var query = QueryHelpers.ParseQuery(location.Substring(location.IndexOf('?')));
            Assert.Equal("12", query["NatID"]);
            Assert.Equal("34", query["GroupID"]);
            // The token issued by the Identity API is read without validation; its natid and
            // chapid claims must carry the mapped ids.
            var claims = new JwtSecurityTokenHandler().ReadJwtToken(query["Jwt"]).Claims.ToDictionary(c => c.Type, c => c.Value);
            Assert.Equal("12", claims["natid"]);
            Assert.Equal("34", claims["chapid"]);
            // Following the redirect confirms that the issued token passes the form route's
            // checks.
            Assert.Contains("/dist/main.js", await Site.Follow(location));
        }

        [Theory]
        [InlineData("7", "<script src=\"/dist/main.js\"></script>")]
        [InlineData("8", "<h1>Error 401.03</h1>")]
        public async Task MemberLinkPassesOnOnlyTheMembersToken(string userID, string expected)
        {
            // The token belongs to user 7. A link for user 8 ends on 401.03, the missing-token
            // code, so the token is not handed on for a different user.
            var jwt = SiteFixture.Token("12", "34", "7", "member", 20);

            Assert.Contains(expected, await Site.Follow($"/Poland/group/Warsaw/member/user/{userID}?jwt={jwt}"));
        }

        [Fact]
        public async Task DevelopmentBuildsBundleFromClientApp()
        {
            // A separate server in Development, without the fixture's overrides, so only the
            // site's own configuration applies.
            using (var server = new TestServer(SiteFixture.Site("Development")))
            {
                var script = await server.CreateClient().GetStringAsync("/dist/main.js");

                // The bundle referencing ./ClientApp/boot.js shows it was built from the client
                // sources.
                Assert.Contains("./ClientApp/boot.js", script);
            }
        }
    }
}
