/*
 * Envelope for a service reply: an integer success flag, a message and a list of Contact results.
 */
using System.Collections.Generic;

namespace MobileTime_vNext.Models
{
    public class Response
    {
        public int success { get; set; }
        public string message { get; set; }
        public List<Contact> results { get; set; }
    }
}
