/*
 * Credential handling: fetch a token from user name and password; save, update, clear and read
 * key-value credentials per provider; and read a possibly null punch-in time for a token.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileTime_vNext.Services
{
    public interface ISecurityStore
    {

        string GetToken(string UserName, string Password);

        Task<string> GetTokenAsync(string UserName, string Password);

        Int32 SaveCredentials(string UserName, string ProviderName, IDictionary<string, string> Data);

        Int32 AddOrUpdateCredential(string UserName, string ProviderName, string key, string value);

        Int32 ClearCredentials(string ProviderName);

        IDictionary<string, string> GetCredentials(string ProviderName);

        Task<DateTime?> GetPunchinTimeResultAsync(string AuthToken);

    }
}
