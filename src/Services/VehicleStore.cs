/*
 * Vehicles, their odometer readings and mileage entries on the legacy service.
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
    /// Failures inside each service call are written to ActivityLogger at high priority and
    /// replaced by a fallback: an empty or partial list, -1, or false.
    /// </summary>
    public class VehicleStore : BaseViewModel, IVehicleStore<Vehicle>
    {
        /// <summary>
        /// Class name passed to every WriteError call as the source of the error.
        /// </summary>
        string Logger = "MobileTime_vNext.Services.VehicleStore";

        public List<Vehicle> GetVehicles(string AuthToken)
        {
            // Blocks the caller until the async version finishes. The async body starts on a pool
            // thread, so its awaits do not have to resume on the caller's context, which this wait
            // holds.
            return Task.Run(() => GetVehiclesAsync(AuthToken)).Result;
        }

        public async Task<List<Vehicle>> GetVehiclesAsync(string AuthToken)
        {
            List<Vehicle> Vehicles = new List<Vehicle>();
            try
            {
                // Rows convert in order. If one fails, for example a DBNull in ID or Odometer
                // making Convert throw, the loop stops there and the vehicles already added are
                // still returned.
                foreach (DataRow dr in await LegacyService.GetRowsAsync(LegacyService.Query("GetVehicles", "PWDToken", AuthToken)))
                {
                    Vehicles.Add(new Vehicle()
                    {
                        ID = Convert.ToInt32(dr["ID"]),
                        Description = dr["Description"].ToString(),
                        Odometer = Convert.ToInt32(dr["Odometer"]),
                        PersonalUseFlag = Convert.ToBoolean(dr["PersonalUseFlag"])
                    });
                }
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(GetVehiclesAsync), ex.Message);
            }
            return Vehicles;
        }

        public int GetVehicleMileage(string AuthToken, int ID)
        {
            return Task.Run(() => GetVehicleMileageAsync(AuthToken, ID)).Result;
        }

        public async Task<int> GetVehicleMileageAsync(string AuthToken, int ID)
        {
            int returnValue = -1;
            try
            {
                // A null scalar becomes "-1", so -1 means no reading as well as a failed call. A
                // stored reading of 45210 comes back as 45210.
                returnValue = Convert.ToInt32(await LegacyService.GetScalarAsync(LegacyService.Query("GetVehicleMileage", "PWDToken", AuthToken, "ID", ID), "int") ?? "-1");
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(GetVehicleMileageAsync), ex.Message);
            }
            return returnValue;
        }

        public bool SaveVehicleMileage(string AuthToken, int ID, string Odometer, string Location, string Reimburse)
        {
            return Task.Run(() => SaveVehicleMileageAsync(AuthToken, ID, Odometer, Location, Reimburse)).Result;
        }

        public async Task<bool> SaveVehicleMileageAsync(string AuthToken, int ID, string Odometer, string Location, string Reimburse)
        {
            // The three strings go to Query as given; this method does not check or parse them,
            // and the outcome is whatever Save reads from the reply.
            return await Save(LegacyService.Query("SaveVehicleMileage", "PWDToken", AuthToken, "ID", ID, "Odometer", Odometer, "Location", Location, "Reimburse", Reimburse));
        }

        public async Task<bool> SaveVehicleMileagev2Async(string AuthToken, int VehicleID, string StartingOdometer, string EndingOdometer, string Location)
        {
            // Sends a start and an end reading in place of a single one, under its own service
            // method; no blocking wrapper exists for this version.
            return await Save(LegacyService.Query("SaveVehicleMileagev2", "PWDToken", AuthToken, "VehicleID", VehicleID, "StartingOdometer", StartingOdometer, "EndingOdometer", EndingOdometer, "Location", Location));
        }

        async Task<bool> Save(string methodAndQuery)
        {
            bool returnValue = false;
            try
            {
                // A null reply yields false. A reply that Convert cannot read as a boolean throws,
                // and the catch below also leaves false.
                returnValue = Convert.ToBoolean(await LegacyService.GetScalarAsync(methodAndQuery, "boolean"));
            }
            catch (Exception ex)
            {
                // Logs under the part of the query before its first '?', because Save serves more
                // than one service method and has no single nameof to use.
                ActivityLogger.WriteError("High", Logger, methodAndQuery.Split('?')[0], ex.Message);
            }
            return returnValue;
        }
    }
}
