using System.Threading.Tasks;

namespace BH.Signup.Core.Domain
{
    public interface ILogService
    {
        /// <summary>
        /// Logs the request and returns the id of the new log entry.
        /// </summary>
        Task<int> Log(LogRequest request);
    }
}
