/*
 * The signed-in user's punch status rows from the legacy service; the request carries the device
 * position, which the service records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using MobileTime_vNext.Models;
using MobileTime_vNext.ViewModels;

namespace MobileTime_vNext.Services
{
    /// <summary>
    /// Each row of the reply becomes one UserStatus, and all three public entry points end in
    /// GetPunchinStatusAsync.
    /// </summary>
    public class UserStatusStore : BaseViewModel, IUserStatusStore<UserStatus>
    {
        string Logger = "MobileTime_vNext.Services.UserStatusStore";

        public List<UserStatus> GetPunchinStatus(string AuthToken, double Lng, double Lat)
        {
            return Task.Run(() => GetPunchinStatusAsync(AuthToken, Lng, Lat)).Result;
        }

        public async Task<List<UserStatus>> GetPunchinStatusAsyncTest(string AuthToken, double Lng, double Lat)
        {
            // Forwards unchanged, so it answers the same list, including the same empty list on
            // failure.
            return await GetPunchinStatusAsync(AuthToken, Lng, Lat);
        }

        public async Task<List<UserStatus>> GetPunchinStatusAsync(string AuthToken, double Lng, double Lat)
        {
            List<UserStatus> Statuses = new List<UserStatus>();
            try
            {
                // Lng goes before Lat, and Query writes both in invariant culture.
                foreach (DataRow dr in await LegacyService.GetRowsAsync(LegacyService.Query("GetPunchinStatus", "PWDToken", AuthToken, "Lng", Lng, "Lat", Lat)))
                {
                    // The two time columns go through ToDateTime, which turns DBNull into null.
                    // The integer and decimal columns are converted directly, so a DBNull there
                    // throws, ends the loop and returns the rows mapped so far. DBNull text
                    // columns become empty strings.
                    Statuses.Add(new UserStatus()
                    {
                        Extension = dr["Extension"].ToString(),
                        Name = dr["Name"].ToString(),
                        CellPhone = dr["CellPhone"].ToString(),
                        WorkStatus = Convert.ToInt32(dr["WorkStatus"]),
                        Division = dr["Division"].ToString(),
                        StatusDateTime = LegacyService.ToDateTime(dr["StatusDateTime"]),
                        TaskDescription = dr["TaskDescription"].ToString(),
                        TaskID = Convert.ToInt32(dr["TaskID"]),
                        Customer = dr["Customer"].ToString(),
                        TaskPunchInDateTime = LegacyService.ToDateTime(dr["TaskPunchInDateTime"]),
                        PunchedInMinutes = Convert.ToInt32(dr["PunchedInMinutes"]),
                        WeeklyHoursWorked = Convert.ToDecimal(dr["WeeklyHoursWorked"])
                    });
                }
            }
            catch (Exception ex)
            {
                // Every entry point logs under GetPunchinStatusAsync, since they all run this
                // method.
                ActivityLogger.WriteError("High", Logger, nameof(GetPunchinStatusAsync), ex.Message);
            }
            return Statuses;
        }
    }
}
