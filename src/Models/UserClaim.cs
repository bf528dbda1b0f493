/*
 * Shape of one identity claim as ITokenStore.GetUserClaims returns it: issuer details, subject,
 * claim type and value, and an untyped Properties object.
 */
using System;

namespace MobileTime_vNext.Models
{
    public class UserClaim
    {
        public string Issuer { get; set; }
        public string OriginalIssuer { get; set; }
        public Object Properties { get; set; }
        public string Subject { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
        public string ValueType { get; set; }
    }
}
