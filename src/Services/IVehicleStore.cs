/*
 * Vehicle list, odometer lookup and mileage saving, in blocking and async pairs. The first save
 * takes one odometer reading and a reimburse string; the v2 save takes starting and ending
 * readings instead and has only an async form.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileTime_vNext.Services
{
    public interface IVehicleStore<Vehicle>
    {
        List<Vehicle> GetVehicles(string AuthToken);
        Task<List<Vehicle>> GetVehiclesAsync(string AuthToken);

        int GetVehicleMileage(string AuthToken, int ID);
        Task<int> GetVehicleMileageAsync(string AuthToken, int ID);

        bool SaveVehicleMileage(string AuthToken, int ID, string Odometer, string Location, string Reimburse);
        Task<bool> SaveVehicleMileageAsync(string AuthToken, int ID, string Odometer, string Location, string Reimburse);

        Task<bool> SaveVehicleMileagev2Async(string AuthToken, int VehicleID, string StartingOdometer, string EndingOdometer, string Location);

    }
}
