using System.Collections.Generic;
using System.Threading.Tasks;

namespace BH.Signup.Core.Services
{
    public interface IClientMappingsService
    {
        /// <summary>
        /// The ids of the mapped url names, keyed by the lower-case name; names not mapped are left out.
        /// </summary>
        Task<Dictionary<string, int>> GetUrlMappingValues(string natMap, string groupMap);
    }
}
