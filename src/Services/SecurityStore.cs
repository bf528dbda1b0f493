/*
 * Sign-in token and last punch-in time from the legacy service, and the saved credentials: one
 * key-value dictionary per provider name, kept in a file under the user's local application data
 * so that a restart restores the login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using MobileTime_vNext.ViewModels;

namespace MobileTime_vNext.Services
{
    /// <summary>
    /// Each credential method reads the whole file, changes one provider's dictionary and writes
    /// the whole file back, so other providers' entries carry over unchanged.
    /// </summary>
    public class SecurityStore : BaseViewModel, ISecurityStore
    {
        string Logger = "MobileTime_vNext.Services.SecurityStore";

        /// <summary>
        /// This path is computed on each access from App.APPNAME, so every read and write uses the
        /// app's folder under local application data.
        /// </summary>
        static string CredentialsFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), App.APPNAME, "credentials.json");

        public string GetToken(string UserName, string Password)
        {
            return Task.Run(() => GetTokenAsync(UserName, Password)).Result;
        }

        public async Task<string> GetTokenAsync(string UserName, string Password)
        {
            string returnValue = "";
            try
            {
                // An empty string means no token: both a reply without a "string" element and a
                // caught failure give it.
                returnValue = await LegacyService.GetScalarAsync(LegacyService.Query("GetToken", "UserName", UserName, "Password", Password), "string") ?? "";
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(GetTokenAsync), ex.Message);
            }
            return returnValue;
        }

        public async Task<DateTime?> GetPunchinTimeResultAsync(string AuthToken)
        {
            DateTime? returnValue = null;
            try
            {
                var result = await LegacyService.GetScalarAsync(LegacyService.Query("GetPunchinTime", "PWDToken", AuthToken), "dateTime");
                // An empty or missing dateTime element leaves the answer null.
                if (!string.IsNullOrEmpty(result))
                {
                    // ToDateTime parses with the invariant culture, so ISO text such as the "s"
                    // format reads the same on any device. Unparsable text throws, and the answer
                    // stays null.
                    returnValue = LegacyService.ToDateTime(result);
                }
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(GetPunchinTimeResultAsync), ex.Message);
            }
            return returnValue;
        }

        public Int32 SaveCredentials(string UserName, string ProviderName, IDictionary<string, string> Data)
        {
            var all = ReadAll();
            // The provider's entry is replaced by a copy of Data, not merged with it, so keys
            // missing from Data are dropped. The count returned is that of Data.
            all[ProviderName] = new Dictionary<string, string>(Data);
            WriteAll(all);
            return Data.Count;
        }

        public Int32 AddOrUpdateCredential(string UserName, string ProviderName, string key, string value)
        {
            var all = ReadAll();
            if (!all.ContainsKey(ProviderName))
            {
                all[ProviderName] = new Dictionary<string, string>();
            }
            all[ProviderName][key] = value;
            WriteAll(all);
            // The answer is 1 whether the key was added or overwritten.
            return 1;
        }

        public Int32 ClearCredentials(string ProviderName)
        {
            var all = ReadAll();
            Dictionary<string, string> removed;
            // When the provider has no entry, nothing is written and 0 is answered. Otherwise the
            // answer is the number of keys removed.
            if (!all.Remove(ProviderName, out removed))
            {
                return 0;
            }
            WriteAll(all);
            return removed.Count;
        }

        public IDictionary<string, string> GetCredentials(string ProviderName)
        {
            Dictionary<string, string> found;
            // The dictionary is freshly deserialized, so changing it does not touch the file. An
            // unknown provider gives an empty dictionary, not null.
            return ReadAll().TryGetValue(ProviderName, out found) ? found : new Dictionary<string, string>();
        }

        static Dictionary<string, Dictionary<string, string>> ReadAll()
        {
            // Before the first save there is no file, which reads as no providers.
            if (!File.Exists(CredentialsFile))
            {
                return new Dictionary<string, Dictionary<string, string>>();
            }
            return JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(CredentialsFile));
        }

        static void WriteAll(Dictionary<string, Dictionary<string, string>> all)
        {
            // File.WriteAllText does not create folders, so the app's folder is made first.
            Directory.CreateDirectory(Path.GetDirectoryName(CredentialsFile));
            File.WriteAllText(CredentialsFile, JsonSerializer.Serialize(all));
        }
    }
}
