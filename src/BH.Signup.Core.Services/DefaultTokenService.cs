/*
 * Decodes JWTs locally and asks the Identity API for signup tokens over HTTP. The API's base
 * address comes from IdentityProxySettings at construction.
 */
using BH.API.Identity.Client.NetCore;
using BH.Signup.Core.Domain;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace BH.Signup.Core.Services
{
    public class DefaultTokenService : ITokenService
    {
        /// <summary>
        /// One HttpClient is shared by every instance, so connections are reused across requests.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        public DefaultTokenService(IOptions<IdentityProxySettings> identityProxySettings)
        {
            IdentitySettings = identityProxySettings.Value;
        }

        public IdentityProxySettings IdentitySettings { get; private set; }

        public DecodedJwtToken DecodeJwtToken(string jwtToken)
        {
            var token = new JwtSecurityTokenHandler().ReadJwtToken(jwtToken);
            // ReadJwtToken only parses the token and checks neither its signature nor its
            // lifetime. A string that is not a JWT throws.
            return new DecodedJwtToken()
            {
                Expires = token.ValidTo,
                Claims = token.Claims.Select(c => new KeyValuePair<string, string>(c.Type, c.Value)).ToList()
            };
        }

        public async Task<SignupTokenCreateRs> GetSignupToken(SignupTokenCreateRq request)
        {
            var response = await Client.PostAsJsonAsync(new Uri(new Uri(IdentitySettings.BaseUrl), "api/signuptoken"), request);
            // A non-success status throws HttpRequestException before the body is read.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<SignupTokenCreateRs>();
        }
    }
}
