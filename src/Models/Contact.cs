/*
 * A chat subscriber: name, phone number, email and availability (a Status name). The phone book
 * shows the availability as an icon.
 */
namespace MobileTime_vNext.Models
{
    public class Contact
    {
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Status { get; set; }

        public string ContactAvailabilityImage => Status == Models.Status.Available.ToString() ? "stay_primary_portrait_white_3x.png" : "phonelink_erase_white_3x.png";
    }
}
