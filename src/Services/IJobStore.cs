/*
 * Job lookup by customer, project ID and description, and creation of a customer location at a
 * longitude and latitude, each in blocking and async form.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileTime_vNext.Services
{
    public interface IJobStore<Job>
    {
        List<Job> GetJobs(string AuthCode, string Customer, string ProjectID, string Description);
        Task<List<Job>> GetJobsAsync(string AuthCode, string Customer, string ProjectID, string Description);
     
        bool CreateLocation(string AuthToken, string Customer, double Lng, double Lat) ;
        Task<bool> CreateLocationAsync(string AuthToken, string Customer, double Lng, double Lat);
    }
}
