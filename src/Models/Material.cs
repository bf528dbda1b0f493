/*
 * One materials entry, with its own ID and the owning user's ID.
 */
namespace MobileTime_vNext.Models
{
    public class Material
    {
        public string Materials { get; set; }
        public string UserID { get; set; }
        public int ID { get; set; }

    }
}
