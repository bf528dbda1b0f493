/*
 * Time clock and task punches on the legacy service. Each punch answers the new record's ID, or
 * -1 when the service refuses it or cannot be reached.
 */
using System;
using System.Threading.Tasks;
using MobileTime_vNext.ViewModels;

namespace MobileTime_vNext.Services
{
    /// <summary>
    /// Each punch builds a query with LegacyService.Query and hands it to Punch, which reads the
    /// reply's "long" element as the new record's ID. The synchronous methods block on their async
    /// twins.
    /// </summary>
    public class ClockStore : BaseViewModel, IClockStore
    {
        string Logger = "MobileTime_vNext.Services.ClockStore";

        public long PunchOutTime(string AuthToken, DateTime? ActionDateTime, string PunchinSource, string Early, string NeedsApproval, string ShiftStart, string ShiftEnd)
        {
            // Task.Run starts the async call on a pool thread, so its awaits do not have to resume
            // on the caller's context while .Result blocks it. Without this, a caller on the UI
            // thread could deadlock.
            return Task.Run(() => PunchOutTimeAsync(AuthToken, ActionDateTime, PunchinSource, Early, NeedsApproval, ShiftStart, ShiftEnd)).Result;
        }

        public async Task<long> PunchOutTimeAsync(string AuthToken, DateTime? ActionDateTime, string PunchinSource, string Early, string NeedsApproval, string ShiftStart, string ShiftEnd)
        {
            // The "s" format writes local time as year-month-dayThour:minute:second with no zone.
            // A null time makes Query send an empty ActionDateTime value.
            return await Punch(LegacyService.Query("PunchOutTime", "PWDToken", AuthToken, "ActionDateTime", ActionDateTime?.ToString("s"), "PunchinSource", PunchinSource,
                "Early", Early, "NeedsApproval", NeedsApproval, "ShiftStart", ShiftStart, "ShiftEnd", ShiftEnd));
        }

        public long PunchInTime(string AuthToken, DateTime? ActionDateTime, string PunchinSource, string LaborCode, string Late, string NeedsApproval, string ShiftStart, string ShiftEnd)
        {
            return Task.Run(() => PunchInTimeAsync(AuthToken, ActionDateTime, PunchinSource, LaborCode, Late, NeedsApproval, ShiftStart, ShiftEnd)).Result;
        }

        public async Task<long> PunchInTimeAsync(string AuthToken, DateTime? ActionDateTime, string PunchinSource, string LaborCode, string Late, string NeedsApproval, string ShiftStart, string ShiftEnd)
        {
            return await Punch(LegacyService.Query("PunchInTime", "PWDToken", AuthToken, "ActionDateTime", ActionDateTime?.ToString("s"), "PunchinSource", PunchinSource,
                "LaborCode", LaborCode, "Late", Late, "NeedsApproval", NeedsApproval, "ShiftStart", ShiftStart, "ShiftEnd", ShiftEnd));
        }

        public long PunchOutTask(string AuthToken, string TimeID, DateTime? StartTime, DateTime? EndTime, string WorkDone, string Rate, string Completed, string Odometer, string VehicleID)
        {
            // This overload takes no Materials or Lunch, so both go as null, which Query sends as
            // empty values.
            return Task.Run(() => PunchOutTaskAsync(AuthToken, TimeID, StartTime, EndTime, WorkDone, Rate, Completed, Odometer, VehicleID, null, null)).Result;
        }

        public async Task<long> PunchOutTaskAsync(string AuthToken, string TimeID, DateTime? StartTime, DateTime? EndTime, string WorkDone, string Rate, string Completed, string Odometer, string VehicleID, string Materials, string Lunch)
        {
            // StartTime and EndTime use the same "s" format as the other punches, so a null time
            // goes as an empty value.
            return await Punch(LegacyService.Query("PunchOutTask", "PWDToken", AuthToken, "TimeID", TimeID, "StartTime", StartTime?.ToString("s"), "EndTime", EndTime?.ToString("s"),
                "WorkDone", WorkDone, "Rate", Rate, "Completed", Completed, "Odometer", Odometer, "VehicleID", VehicleID, "Materials", Materials, "Lunch", Lunch));
        }

        public long PunchInTask(string AuthToken, DateTime? ActionDateTime, string TaskID, string customerName, string TaskDescription, string Odometer, string VehicleID)
        {
            return Task.Run(() => PunchInTaskAsync(AuthToken, ActionDateTime, TaskID, customerName, TaskDescription, Odometer, VehicleID)).Result;
        }

        public async Task<long> PunchInTaskAsync(string AuthToken, DateTime? ActionDateTime, string TaskID, string customerName, string TaskDescription, string Odometer, string VehicleID)
        {
            return await Punch(LegacyService.Query("PunchInTask", "PWDToken", AuthToken, "ActionDateTime", ActionDateTime?.ToString("s"), "TaskID", TaskID,
                "CustomerName", customerName, "TaskDescription", TaskDescription, "Odometer", Odometer, "VehicleID", VehicleID));
        }

        async Task<long> Punch(string methodAndQuery)
        {
            // -1 is the answer for every failure here: a reply without a "long" element leaves it
            // in place, and so does any exception below.
            long returnValue = -1;
            try
            {
                var result = await LegacyService.GetScalarAsync(methodAndQuery, "long");
                if (result != null)
                {
                    // Text that is not a whole number, or is outside the Int64 range, throws here
                    // and ends as -1 through the catch. A reply of "1234" gives 1234.
                    returnValue = Convert.ToInt64(result);
                }
            }
            catch (Exception ex)
            {
                // Only the method name is logged. For "PunchInTime?PWDToken=..." the split keeps
                // "PunchInTime", so the query and its token stay out of the log.
                ActivityLogger.WriteError("High", Logger, methodAndQuery.Split('?')[0], ex.Message);
            }
            return returnValue;
        }
    }
}
