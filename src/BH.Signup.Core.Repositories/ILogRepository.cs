using BH.Signup.Core.Domain;
using System.Threading.Tasks;

namespace BH.Signup.Core.Repositories
{
    public interface ILogRepository
    {
        /// <summary>
        /// Stores the request and returns the id of the new row.
        /// </summary>
        Task<int> Log(LogRequest request);
    }
}
