/*
 * A customer as the customer search lists it: a display name and its numeric NameID.
 */
namespace MobileTime_vNext.Models
{
    public class Customer
    {
        public string Name { get; set; }
        public int NameID { get; set; }
    }
}
