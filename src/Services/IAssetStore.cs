/*
 * Asset calls, each taking a token string: list asset types, list the assets of one type, and
 * record an asset's new location against a customer and a job.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MobileTime_vNext.Models;

namespace MobileTime_vNext.Services
{
    public interface IAssetStore
    {
        Task<List<AssetType>> ReturnAssetTypes(string PWDToken);
        Task<List<Asset>> ReturnAssets(string PWDToken, string AssetType);

        Task<bool> UpdateAssetLocation(string PWDToken, long ID, long CustomerID, string Location, long JobID);


    }
}
