/*
 * Builds an auth header from user name, GUID and location, and lists the user claims for an
 * application.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MobileTime_vNext.Models;

namespace MobileTime_vNext.Services
{
    public interface ITokenStore
    {
        Task<string> GetAuthHeader(string UserName, string GUID, string Location);
        Task<List<UserClaim>> GetUserClaims(string application);
    }
}
