using System;
using System.Collections.Generic;

namespace BH.Signup.Core.Domain
{
    /// <summary>
    /// A JWT's expiry and its claims as claim type and value.
    /// </summary>
    public class DecodedJwtToken
    {
        public DateTime Expires { get; set; }
        public IEnumerable<KeyValuePair<string, string>> Claims { get; set; }
    }
}
