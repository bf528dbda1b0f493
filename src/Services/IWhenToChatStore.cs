/*
 * Contact calls that each take a Contact: update a subscriber, and fetch subscriber or phone book
 * lists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileTime_vNext.Services
{
    public interface IWhenToChatStore<Contact>
    {
        Task<Contact> UpdateSubscriber(Contact contact);

        Task<List<Contact>> GetSubscriber(Contact contact);

        Task<List<Contact>> GetPhoneBook(Contact contact);
    }
}
