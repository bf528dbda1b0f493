/*
 * Two-value availability state: Unavailable is stored as 0 and Available as 1.
 */
namespace MobileTime_vNext.Models
{
    public enum Status
    {
        Unavailable = 0,
        Available = 1
    }
}
