/*
 * A vendor as the vendor store lists it: a display name and its numeric NameID.
 */
namespace MobileTime_vNext.Models
{
    public class Vendor
    {
        public string Name { get; set; }
        public int NameID { get; set; }
    }
}
