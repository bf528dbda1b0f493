/*
 * Customer search by name, optionally narrowed by longitude and latitude, each in a blocking and
 * an async form. Customer is a type parameter, not a fixed model.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileTime_vNext.Services
{
    public interface ICustomerStore<Customer>
    {

        List<Customer> GetCustomers(string AuthCode, string Name);

       Task<List<Customer>> GetCustomersAsync(string AuthCode, string Name);
        
        List<Customer> GetCustomers(string AuthCode, string Name, double Lng, double Lat);
        
        Task<List<Customer>> GetCustomersAsync(string AuthCode, string Name, double Lng, double Lat);
    }
}
