/*
 * Fetches a user's punch-in status rows for an auth token and a position, longitude first, in
 * blocking, async and async test forms.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileTime_vNext.Services
{
    public interface IUserStatusStore<UserStatus>
    {

        List<UserStatus> GetPunchinStatus(string AuthToken, double  Lng, double Lat);
        Task<List<UserStatus>> GetPunchinStatusAsync(string AuthToken, double Lng, double Lat);
        Task<List<UserStatus>> GetPunchinStatusAsyncTest(string AuthToken, double Lng, double Lat);

    }
}
