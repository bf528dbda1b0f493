/*
 * An asset as the asset list shows it: description, the customer and location it stands at, and
 * the task it is booked to, if any.
 */
namespace MobileTime_vNext.Models
{
    public class Asset
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public string Customer { get; set; }
        public string Location { get; set; }
        public string TaskDescription { get; set; }
        public int TaskID { get; set; }
    }
}
