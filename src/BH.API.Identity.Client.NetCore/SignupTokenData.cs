/*
 * Wraps the issued signup token under the reply's Data field.
 */
namespace BH.API.Identity.Client.NetCore
{
    public class SignupTokenData
    {
        public SignupToken Token { get; set; }
    }
}
