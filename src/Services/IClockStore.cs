/*
 * Clock actions for shifts and tasks, each in a blocking form and a Task-returning form that take
 * the auth token and return a long. Shift punches carry action time, source, early or late and
 * approval flags, and shift bounds; task punches carry task, customer, odometer and vehicle.
 */
using System;
using System.Threading.Tasks;

namespace MobileTime_vNext.Services
{
    public interface IClockStore
    {
        /// <summary>
        /// Only ActionDateTime is a typed, nullable time; the flags and shift bounds are passed as
        /// strings.
        /// </summary>
        long PunchOutTime(string AuthToken, DateTime? ActionDateTime, string PunchinSource, string Early, string NeedsApproval, string ShiftStart, string ShiftEnd);

        Task<long> PunchOutTimeAsync(string AuthToken, DateTime? ActionDateTime, string PunchinSource, string Early, string NeedsApproval, string ShiftStart, string ShiftEnd);

        long PunchInTime(string AuthToken, DateTime? ActionDateTime, string PunchinSource, string LaborCode, string Late, string NeedsApproval, string ShiftStart, string ShiftEnd);

        Task<long> PunchInTimeAsync(string AuthToken, DateTime? ActionDateTime, string PunchinSource, string LaborCode, string Late, string NeedsApproval, string ShiftStart, string ShiftEnd);
        
        long PunchOutTask(string AuthToken, string TimeID, DateTime? StartTime, DateTime? EndTime, string WorkDone, string Rate, string Completed, string Odometer, string VehicleID);
        
        /// <summary>
        /// Only the async task punch-out also takes Materials and Lunch, so the two punch-out forms
        /// send different data.
        /// </summary>
        Task<long> PunchOutTaskAsync(string AuthToken, string TimeID, DateTime? StartTime, DateTime? EndTime, string WorkDone, string Rate, string Completed, string Odometer, string VehicleID, string Materials, string Lunch);
        
        long PunchInTask(string AuthToken, DateTime? ActionDateTime, string TaskID, string customerName, string TaskDescription, string Odometer, string VehicleID);

        Task<long> PunchInTaskAsync(string AuthToken, DateTime? ActionDateTime, string TaskID, string customerName, string TaskDescription, string Odometer, string VehicleID);
    }
}
