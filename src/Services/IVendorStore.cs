/*
 * Vendor search by filter text near a longitude and latitude, and creation of a vendor at a
 * position, returning a long.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileTime_vNext.Services
{
    public interface IVendorStore<Vendor>
    {
        Task<List<Vendor>> GetVendors(string AuthToken, string filter, double Longitude, double Latitude);

        Task<long> CreateVendor(string AuthToken, string Name, double Longitude, double Latitude);
    }
}
