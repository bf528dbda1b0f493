/*
 * The token service at App.VNEXTSERVERPATH: an auth header for the signed-in user (the legacy
 * token in App.AuthToken vouches for the request), and the user's claims for an application,
 * asked with that header.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using MobileTime_vNext.Models;
using MobileTime_vNext.ViewModels;

namespace MobileTime_vNext.Services
{
    /// <summary>
    /// Both calls go to App.VNEXTSERVERPATH with their own HttpClient. They log failures and answer
    /// an empty string or an empty list.
    /// </summary>
    public class TokenStore : BaseViewModel, ITokenStore
    {
        string Logger = "MobileTime_vNext.Services.TokenStore";

        public async Task<string> GetAuthHeader(string UserName, string GUID, string Location)
        {
            string returnValue = "";
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(App.VNEXTSERVERPATH);
                    // Query escapes every value. App.AuthToken is read at call time, and an unset
                    // token is sent as an empty value.
                    using (HttpResponseMessage response = await client.GetAsync(LegacyService.Query("api/token/header", "UserName", UserName, "GUID", GUID, "Location", Location, "PWDToken", App.AuthToken)))
                    {
                        // A non-success status throws here, so the caller gets an empty string
                        // rather than an error body.
                        response.EnsureSuccessStatusCode();
                        // The whole response body, unparsed, is taken as the header value.
                        returnValue = await response.Content.ReadAsStringAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(GetAuthHeader), ex.Message);
            }
            return returnValue;
        }

        public async Task<List<UserClaim>> GetUserClaims(string application)
        {
            List<UserClaim> Claims = new List<UserClaim>();
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(App.VNEXTSERVERPATH);
                    // TryAddWithoutValidation lets a value such as a scheme followed by a token
                    // through without the header parser checking it. The header sent is whatever
                    // App.AuthHeader holds when this runs.
                    client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", App.AuthHeader);
                    using (HttpResponseMessage response = await client.GetAsync(LegacyService.Query("api/token/claims", "application", application)))
                    {
                        response.EnsureSuccessStatusCode();
                        // Property names match regardless of case, so a camelCase JSON field fills
                        // the PascalCase property of the same name.
                        Claims = JsonSerializer.Deserialize<List<UserClaim>>(await response.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    }
                }
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(GetUserClaims), ex.Message);
            }
            return Claims;
        }
    }
}
