/*
 * Fetches asset lists and asset type names from a remote server and sends asset location updates.
 * Each method opens its own HttpClient against App.OLDSERVERPATH and issues a GET with the token
 * in the query string. List replies are read as XML into a DataSet, and every row of every table
 * is mapped to a model. The update call reads the first "boolean" element of its XML reply.
 * Exceptions are logged through ActivityLogger with the method name, and the method then returns
 * the list built so far or false, so callers cannot tell a failure from an empty result.
 */
using MobileTime_vNext.Models;
using MobileTime_vNext.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;

namespace MobileTime_vNext.Services
{
    public class AssetStore : BaseViewModel, IAssetStore
  {

    /// <summary>
    /// Source name passed with every error log entry from this class.
    /// </summary>
    string Logger = "MobileTime_vNext.Services.AssetStore";
    public async Task<List<Asset>> ReturnAssets(string PWDToken, string AssetType)
        {
            List<Asset> Assets = new List<Asset>();
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // The trailing slash makes the relative method name append to the server path
                    // instead of replacing its last segment.
                    client.BaseAddress = new Uri(App.OLDSERVERPATH + "/");
                    // A null AssetType is sent as an empty value.
                    using (HttpResponseMessage response = await client.GetAsync("ReturnAssets?PWDToken=" + PWDToken + "&AssetType=" + Uri.EscapeDataString(AssetType ?? "")))
                    {
                        DataSet ds = new DataSet();
                        var returnValuesXml = await response.Content.ReadAsStringAsync();
                        StringReader returnValuesStringReader = new StringReader(returnValuesXml);
                        // Auto mode infers the schema, so each repeated element becomes a table.
                        // The HTTP status is not checked, so a reply that is not valid XML throws
                        // here and is logged.
                        ds.ReadXml(returnValuesStringReader, XmlReadMode.Auto);


                        foreach (DataTable table in ds.Tables)
                        {
                            foreach (DataRow dr in table.Rows)
                            {

                                Asset asset = new Asset();

                                // A missing or DBNull ID throws. Rows already added stay in the
                                // returned list.
                                asset.ID = Convert.ToInt32(dr["ID"]);
                                asset.Description = dr["Description"].ToString();
                                // The DataRow indexer returns DBNull rather than null for absent
                                // values, and DBNull.ToString() is empty, so both paths give "". A
                                // column missing from the inferred table throws instead.
                                asset.Customer = dr["Customer"] != null ? dr["Customer"].ToString() : "";
                                asset.Location = dr["Location"] != null ? dr["Location"].ToString() : "";
                                asset.TaskDescription = dr["TaskDescription"] != null ? dr["TaskDescription"].ToString() : "";
                                // A DBNull TaskID becomes 0, and a value of "17" becomes 17.
                                asset.TaskID = !dr["TaskID"].Equals(DBNull.Value) ? Convert.ToInt32(dr["TaskID"].ToString()) : 0;

                                Assets.Add(asset);

                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(ReturnAssets), ex.Message);
            }
            return Assets;
        }

        public async Task<List<AssetType>> ReturnAssetTypes(string PWDToken)
        {
            List<AssetType> AssetTypes = new List<AssetType>();
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(App.OLDSERVERPATH + "/");
                    using (HttpResponseMessage response = await client.GetAsync("ReturnAssetTypes?PWDToken=" + PWDToken))
                    {
                        DataSet ds = new DataSet();
                        var returnValuesXml = await response.Content.ReadAsStringAsync();
                        StringReader returnValuesStringReader = new StringReader(returnValuesXml);
                        ds.ReadXml(returnValuesStringReader, XmlReadMode.Auto);


                        foreach (DataTable table in ds.Tables)
                        {
                            foreach (DataRow dr in table.Rows)
                            {

                                AssetType Type = new AssetType();
                                // Each row contributes one name taken from its AssetType column.
                                Type.Name = dr["AssetType"] != null ? dr["AssetType"].ToString() : "";
                                AssetTypes.Add(Type);

                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(ReturnAssetTypes), ex.Message);
            }
            return AssetTypes;
        }

        public async Task<bool> UpdateAssetLocation(string PWDToken, long ID, long CustomerID, string Location, long JobID)
        {
            bool returnValue = false;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(App.OLDSERVERPATH +  "/");
                    // CustomerID travels as the NameID parameter. A null Location is sent as an
                    // empty value.
                    using (HttpResponseMessage response = await client.GetAsync(string.Format("UpdateAssetLocationV2?PWDToken={0}&ID={1}&NameID={2}&Location={3}&JobID={4}",PWDToken,ID,CustomerID,Uri.EscapeDataString(Location ?? ""),JobID)))
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        // With no resolver set, loading does not fetch external DTDs or entities
                        // referenced by the reply.
                        xmlDoc.XmlResolver = null;
                        var xml = await response.Content.ReadAsStringAsync();
                        StringReader stringReader = new StringReader(xml);
                        xmlDoc.Load(stringReader);
                        // With no boolean element the result stays false. Text other than true or
                        // false (in any letter case) throws, is logged, and also gives false.
                        if (xmlDoc.GetElementsByTagName("boolean").Count > 0)
                        {
                            returnValue = Convert.ToBoolean(xmlDoc.GetElementsByTagName("boolean")[0].InnerText);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(UpdateAssetLocation), ex.Message);
            }
            return returnValue;
        }
    }
}
