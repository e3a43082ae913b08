/*
 * Passes log requests to the injected repository unchanged and returns its task, so callers
 * receive the new row id.
 */
using BH.Signup.Core.Domain;
using BH.Signup.Core.Repositories;
using System.Threading.Tasks;

namespace BH.Signup.Core.Services
{
    public class DefaultLogService : ILogService
    {
        public DefaultLogService(ILogRepository logRepository)
        {
            LogRepository = logRepository;
        }

        public ILogRepository LogRepository { get; private set; }

        public Task<int> Log(LogRequest request)
        {
            return LogRepository.Log(request);
        }
    }
}
