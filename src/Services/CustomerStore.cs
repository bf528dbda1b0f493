/*
 * Customer search on the legacy service: by name, and near a position when one is given (0,0
 * is no position).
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
    /// Every overload ends in the four-argument async search, which maps each returned row to a
    /// Customer.
    /// </summary>
    public class CustomerStore : BaseViewModel, ICustomerStore<Customer>
    {
        string Logger = "MobileTime_vNext.Services.CustomerStore";

        public List<Customer> GetCustomers(string AuthCode, string Name)
        {
            return Task.Run(() => GetCustomersAsync(AuthCode, Name)).Result;
        }

        public async Task<List<Customer>> GetCustomersAsync(string AuthCode, string Name)
        {
            // 0,0 stands for no position, so a name-only search is the positional one with both
            // coordinates zero.
            return await GetCustomersAsync(AuthCode, Name, 0, 0);
        }

        public List<Customer> GetCustomers(string AuthCode, string Name, double Lng, double Lat)
        {
            return Task.Run(() => GetCustomersAsync(AuthCode, Name, Lng, Lat)).Result;
        }

        public async Task<List<Customer>> GetCustomersAsync(string AuthCode, string Name, double Lng, double Lat)
        {
            List<Customer> Customers = new List<Customer>();
            try
            {
                // Lng goes before Lat. Query writes the doubles in invariant culture, so -73.5 is
                // sent as "-73.5" on any device.
                foreach (DataRow dr in await LegacyService.GetRowsAsync(LegacyService.Query("GetCustomers", "PWDToken", AuthCode, "Name", Name, "Lng", Lng, "Lat", Lat)))
                {
                    // A NameID that is missing or DBNull throws and stops the loop, but the rows
                    // read before it stay in the returned list. A DBNull Name becomes an empty
                    // string.
                    Customers.Add(new Customer() { NameID = Convert.ToInt32(dr["NameID"]), Name = dr["Name"].ToString() });
                }
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(GetCustomersAsync), ex.Message);
            }
            return Customers;
        }
    }
}
