namespace BH.API.Identity.Client.NetCore
{
    public class SignupToken
    {
        /// <summary>
        /// The JWT.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Unix seconds.
        /// </summary>
        public long Expires { get; set; }
    }
}
