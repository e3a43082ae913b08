namespace BH.API.Identity.Client.NetCore
{
    /// <summary>
    /// Where the Identity API is served.
    /// </summary>
    public class IdentityProxySettings
    {
        public string BaseUrl { get; set; }
    }
}
