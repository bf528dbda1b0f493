/*
 * One punch-in status row from IUserStatusStore. StatusChecker copies its cell phone, work status,
 * task, customer, punch-in time, minutes and weekly hours into app-wide state; an absent time
 * stays null.
 */
using System;

namespace MobileTime_vNext.Models
{
    public class UserStatus
    {
        public string Extension { get; set; }
        public string Name { get; set; }
        public string CellPhone { get; set; }
        public int WorkStatus { get; set; }
        public string Division { get; set; }
        public DateTime? StatusDateTime { get; set; }
        public string TaskDescription { get; set; }
        public int TaskID { get; set; }
        public string Customer { get; set; }
        public DateTime? TaskPunchInDateTime { get; set; }
        public int PunchedInMinutes { get; set; }
        public decimal WeeklyHoursWorked { get; set; }
    }
}
