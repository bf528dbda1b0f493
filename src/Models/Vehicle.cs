/*
 * A vehicle that mileage is logged against, with its odometer reading and a personal-use flag.
 */
namespace MobileTime_vNext.Models
{
    public class Vehicle
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public int Odometer { get; set; }
        public bool PersonalUseFlag { get; set; }
    }
}
