namespace BH.API.Identity.Client.NetCore
{
    /// <summary>
    /// The Identity API's reply to a signup token request.
    /// </summary>
    public class SignupTokenCreateRs
    {
        public SignupTokenData Data { get; set; }
    }
}
