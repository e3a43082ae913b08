using System.Threading.Tasks;

namespace BH.Signup.Core.Services
{
    public interface IFormTemplateClientMapService
    {
        /// <summary>
        /// The national's form template id, 0 when it has none.
        /// </summary>
        Task<int> GetFormTemplateIDForNationalID(int natID);
    }
}
