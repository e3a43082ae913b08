using BH.API.Identity.Client.NetCore;
using BH.Signup.Core.Domain;
using System.Threading.Tasks;

namespace BH.Signup.Core.Services
{
    public interface ITokenService
    {
        /// <summary>
        /// Reads a JWT's expiry and claims without validating it.
        /// </summary>
        DecodedJwtToken DecodeJwtToken(string jwtToken);

        /// <summary>
        /// Asks the Identity API for a new signup token.
        /// </summary>
        Task<SignupTokenCreateRs> GetSignupToken(SignupTokenCreateRq request);
    }
}
