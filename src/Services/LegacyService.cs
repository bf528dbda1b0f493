/*
 * Calls on the legacy business service at App.OLDSERVERPATH, shared by the stores: asmx-style GET
 * methods whose replies are DataSet XML (read as rows) or one scalar element (read as its text).
 * Failures are left to the calling store, which logs them and answers an empty or failing value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;

namespace MobileTime_vNext.Services
{
    public static class LegacyService
    {
        public static string Query(string method, params object[] namesAndValues)
        {
            var pairs = new List<string>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                var value = Convert.ToString(namesAndValues[i + 1], CultureInfo.InvariantCulture);
                pairs.Add(namesAndValues[i] + "=" + Uri.EscapeDataString(value ?? ""));
            }
            return method + "?" + string.Join("&", pairs);
        }

        public static async Task<List<DataRow>> GetRowsAsync(string methodAndQuery)
        {
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(App.OLDSERVERPATH + "/");
                using (HttpResponseMessage response = await client.GetAsync(methodAndQuery))
                {
                    DataSet ds = new DataSet();
                    var returnValuesXml = await response.Content.ReadAsStringAsync();
                    ds.ReadXml(new StringReader(returnValuesXml), XmlReadMode.Auto);
                    return ds.Tables.Cast<DataTable>().SelectMany(table => table.Rows.Cast<DataRow>()).ToList();
                }
            }
        }

        /// <summary>The text of the reply's element named element, or null when the reply has none.</summary>
        public static async Task<string> GetScalarAsync(string methodAndQuery, string element, HttpContent postContent = null)
        {
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(App.OLDSERVERPATH + "/");
                using (HttpResponseMessage response = postContent == null ? await client.GetAsync(methodAndQuery) : await client.PostAsync(methodAndQuery, postContent))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(new StringReader(await response.Content.ReadAsStringAsync()));
                    var found = xmlDoc.GetElementsByTagName(element);
                    return found.Count > 0 ? found[0].InnerText : null;
                }
            }
        }

        public static DateTime? ToDateTime(object value)
        {
            return value == null || value == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }
    }
}
