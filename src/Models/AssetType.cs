/*
 * One asset type, by name, as the asset type picker lists it.
 */
namespace MobileTime_vNext.Models
{
    public class AssetType
    {
        public string Name { get; set; }
    }
}
