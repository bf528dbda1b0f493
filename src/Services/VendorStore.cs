/*
 * Vendor search near a position (0,0 is no position) and new vendors, on the legacy service.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using MobileTime_vNext.Models;
using MobileTime_vNext.ViewModels;

namespace MobileTime_vNext.Services
{
    public class VendorStore : BaseViewModel, IVendorStore<Vendor>
    {
        string Logger = "MobileTime_vNext.Services.VendorStore";

        /// <summary>
        /// Filter, Lng and Lat all go to the service. Rows keep the service's order and map to
        /// NameID and Name only. A failed row conversion stops the loop, and the vendors built so
        /// far are returned.
        /// </summary>
        public async Task<List<Vendor>> GetVendors(string AuthToken, string filter, double Longitude, double Latitude)
        {
            List<Vendor> Vendors = new List<Vendor>();
            try
            {
                foreach (DataRow dr in await LegacyService.GetRowsAsync(LegacyService.Query("GetVendors", "PWDToken", AuthToken, "Filter", filter, "Lng", Longitude, "Lat", Latitude)))
                {
                    Vendors.Add(new Vendor() { NameID = Convert.ToInt32(dr["NameID"]), Name = dr["Name"].ToString() });
                }
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(GetVendors), ex.Message);
            }
            return Vendors;
        }

        public async Task<long> CreateVendor(string AuthToken, string Name, double Longitude, double Latitude)
        {
            long returnValue = -1;
            try
            {
                // -1 comes back both when the service returns null and when the call fails, so
                // callers cannot tell those apart. Any other reply is read as a long.
                returnValue = Convert.ToInt64(await LegacyService.GetScalarAsync(LegacyService.Query("CreateVendor", "PWDToken", AuthToken, "Name", Name, "Lng", Longitude, "Lat", Latitude), "long") ?? "-1");
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(CreateVendor), ex.Message);
            }
            return returnValue;
        }
    }
}
