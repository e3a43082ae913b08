namespace BH.API.Subscriptions.Client.NetCore
{
    /// <summary>
    /// Where the Subscriptions API is served.
    /// </summary>
    public class SubscriptionProxySettings
    {
        public string BaseUrl { get; set; }
    }
}
