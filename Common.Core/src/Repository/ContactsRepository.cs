using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Core.Model;
using Newtonsoft.Json;

namespace Common.Core.Repository
{
    public static class ContactsRepository
    {
        /// <summary>
        /// Fills the contacts from the server (server method CONTACTS.UPDATE); when the server gives nothing back
        /// the contacts are returned as they were.
        /// </summary>
        public static async Task<List<Contact>> UpdateContacts(List<Contact> contacts, bool withPhotos, bool onlyChanged)
        {
            var reply = await WebServiceHelper.GetSafe(WebServiceHelper.Execute<ContactsReply>("CONTACTS.UPDATE",
                new { Logins = contacts.Select(c => c.Login).ToList(), WithPhotos = withPhotos, OnlyChanged = onlyChanged }), false);
            if (reply?.Contacts == null || !reply.Success)
                return contacts;
            foreach (var contact in contacts)
                contact.PhotoName = reply.Contacts.FirstOrDefault(c => c.Login == contact.Login)?.PhotoName ?? contact.PhotoName;
            return contacts;
        }

        class ContactsReply : RequestResult
        {
            [JsonProperty("CONTACTS")]
            public List<Contact> Contacts { get; set; }
        }
    }
}
