/*
 * Jobs of a customer, and new customer locations at a position, on the legacy service.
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
    /// Job search maps rows to Job objects. CreateLocation answers the service's "boolean" element,
    /// and false on any failure.
    /// </summary>
    public class JobStore : BaseViewModel, IJobStore<Job>
    {
        string Logger = "MobileTime_vNext.Services.JobStore";

        public List<Job> GetJobs(string AuthCode, string Customer, string ProjectID, string Description)
        {
            return Task.Run(() => GetJobsAsync(AuthCode, Customer, ProjectID, Description)).Result;
        }

        public async Task<List<Job>> GetJobsAsync(string AuthCode, string Customer, string ProjectID, string Description)
        {
            List<Job> Jobs = new List<Job>();
            try
            {
                // Customer, ProjectID and Description all travel as strings, and a null one is
                // sent as an empty value.
                foreach (DataRow dr in await LegacyService.GetRowsAsync(LegacyService.Query("GetJobs", "PWDToken", AuthCode, "Customer", Customer, "ProjectID", ProjectID, "Description", Description)))
                {
                    // ID and the three doubles are converted without a DBNull check, so such a row
                    // throws and ends the loop, and the jobs read before it are returned. A DBNull
                    // ShortDescription becomes an empty string.
                    Jobs.Add(new Job()
                    {
                        ID = Convert.ToInt32(dr["ID"]),
                        ShortDescription = dr["ShortDescription"].ToString(),
                        BidAmount = Convert.ToDouble(dr["BidAmount"]),
                        ActualCost = Convert.ToDouble(dr["ActualCost"]),
                        HoursToCompletion = Convert.ToDouble(dr["HoursToCompletion"])
                    });
                }
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(GetJobsAsync), ex.Message);
            }
            return Jobs;
        }

        public bool CreateLocation(string AuthToken, string Customer, double Lng, double Lat)
        {
            // Blocks the caller on the async call, which runs on a pool thread so its continuation
            // does not need the caller's context.
            return Task.Run(() => CreateLocationAsync(AuthToken, Customer, Lng, Lat)).Result;
        }

        public async Task<bool> CreateLocationAsync(string AuthToken, string Customer, double Lng, double Lat)
        {
            bool returnValue = false;
            try
            {
                // Convert.ToBoolean maps a missing element (null) to false and parses "true" or
                // "false" in any case. Any other text throws and is logged, leaving false.
                returnValue = Convert.ToBoolean(await LegacyService.GetScalarAsync(LegacyService.Query("CreateLocation", "PWDToken", AuthToken, "Customer", Customer, "Lng", Lng, "Lat", Lat), "boolean"));
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(CreateLocationAsync), ex.Message);
            }
            return returnValue;
        }
    }
}
