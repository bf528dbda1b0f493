/*
 * A logged task entry as task searches return it: its own ID and a TaskID, nullable start and end
 * times, and text for description, work done, customer, lunch and materials.
 */
using System;

namespace MobileTime_vNext.Models
{
    public class UserTask
    {
        public int ID { get; set; }
        public int TaskID { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string TaskDescription { get; set; }
        public string WorkDone { get; set; }
        public string Customer { get; set; }
        public string Lunch { get; set; }
        public string Materials { get; set; }
    }
}
