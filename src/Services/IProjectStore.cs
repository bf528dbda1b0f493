/*
 * Creates a project for a customer with a description and returns a long.
 */
using System.Threading.Tasks;

namespace MobileTime_vNext.Services
{
    public interface IProjectStore
    {

        Task<long> CreateProjectAsync(string AuthToken, string CustomerName, string Description);

    }
}
