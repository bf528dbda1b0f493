/*
 * The chat presence service at App.WHENTOCHATSERVERPATH: a subscriber's record and availability,
 * and the phone book, each reply in the Response envelope. A subscriber is known by phone number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using MobileTime_vNext.Models;
using MobileTime_vNext.ViewModels;

namespace MobileTime_vNext.Services
{
    public class WhenToChatStore : BaseViewModel, IWhenToChatStore<Contact>
    {
        string Logger = "MobileTime_vNext.Services.WhenToChatStore";

        public async Task<Contact> UpdateSubscriber(Contact contact)
        {
            // Sends only the phone number and status. When the reply has no contacts, whether from
            // a failure, a bad reply or empty results, the caller gets its own contact object back
            // unchanged.
            var updated = await Call(LegacyService.Query("UpdateSubscriber", "Auth", App.WhenToChatAuth, "PhoneNumber", contact.PhoneNumber, "Status", contact.Status));
            return updated.FirstOrDefault() ?? contact;
        }

        public async Task<List<Contact>> GetSubscriber(Contact contact)
        {
            return await Call(LegacyService.Query("GetSubscriber", "Auth", App.WhenToChatAuth, "PhoneNumber", contact.PhoneNumber));
        }

        public async Task<List<Contact>> GetPhoneBook(Contact contact)
        {
            return await Call(LegacyService.Query("GetPhoneBook", "Auth", App.WhenToChatAuth, "PhoneNumber", contact.PhoneNumber));
        }

        async Task<List<Contact>> Call(string methodAndQuery)
        {
            List<Contact> Contacts = new List<Contact>();
            try
            {
                // A new HttpClient is created for each call. BaseAddress lets GetAsync take the
                // method-and-query string as a relative URI.
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(App.WHENTOCHATSERVERPATH);
                    using (HttpResponseMessage response = await client.GetAsync(methodAndQuery))
                    {
                        // The body is parsed whatever the HTTP status is. Case-insensitive
                        // matching lets the envelope's fields bind however the server capitalises
                        // them. A body of null or non-JSON text makes this line or the next throw,
                        // and the catch logs it.
                        var reply = JsonSerializer.Deserialize<Response>(await response.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                        if (reply.success == 1)
                        {
                            // success must equal 1. A null results list keeps the empty list, so
                            // callers never receive null.
                            Contacts = reply.results ?? Contacts;
                        }
                        else
                        {
                            // The server's own message is logged under the service method name,
                            // which is the text before the first '?'.
                            ActivityLogger.WriteError("High", Logger, methodAndQuery.Split('?')[0], reply.message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, methodAndQuery.Split('?')[0], ex.Message);
            }
            return Contacts;
        }
    }
}
