namespace BH.API.Identity.Client.NetCore
{
    /// <summary>
    /// Asks the Identity API for a signup token for a national, group and user.
    /// </summary>
    public class SignupTokenCreateRq
    {
        public int NationalId { get; set; }
        public int GroupId { get; set; }
        public string UserId { get; set; }
        public string UserType { get; set; }
        public int AdminId { get; set; }
    }
}
