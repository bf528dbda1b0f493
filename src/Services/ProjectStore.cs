/*
 * New projects for a customer on the legacy service; answers the project's ID, or -1.
 */
using System;
using System.Threading.Tasks;
using MobileTime_vNext.ViewModels;

namespace MobileTime_vNext.Services
{
    public class ProjectStore : BaseViewModel, IProjectStore
    {
        string Logger = "MobileTime_vNext.Services.ProjectStore";

        public async Task<long> CreateProjectAsync(string AuthToken, string CustomerName, string Description)
        {
            long returnValue = -1;
            try
            {
                // A reply without a "long" element becomes "-1", and text that is not an Int64
                // throws and is logged. So -1 stands for every failure, and a valid ID is whatever
                // number the service sends.
                returnValue = Convert.ToInt64(await LegacyService.GetScalarAsync(LegacyService.Query("CreateProject", "PWDToken", AuthToken, "CustomerName", CustomerName, "Description", Description), "long") ?? "-1");
            }
            catch (Exception ex)
            {
                // Only the method name and message are logged, not the customer or the
                // description.
                ActivityLogger.WriteError("High", Logger, nameof(CreateProjectAsync), ex.Message);
            }
            return returnValue;
        }
    }
}
