/*
 * Availability state: Unavailable is stored as 0 and Available as 1; Offline (-2) marks a device
 * without network, which the dashboard reads, like any value of 0 or below, as undetermined.
 */
namespace MobileTime_vNext.Models
{
    public enum Status
    {
        Offline = -2,
        Unavailable = 0,
        Available = 1
    }
}
