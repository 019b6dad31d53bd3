/*
 * Carries one customer account returned by the repository; the account provider copies every one
 * of these properties into ticket properties and the token response.
 */
using System;

namespace JalneNia.CustomerBookingAPI
{
    public class IdentityAccountUser
    {
        public long? ClientId { get; set; }
        public string Code { get; set; }
        public string AccountNumber { get; set; }
        public string Description { get; set; }
        public string PhoneNo { get; set; }
        public string MobileNo { get; set; }
        public string Email { get; set; }
        public string ContactName { get; set; }
        public string Login { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public bool IsActive { get; set; }
        public long? RefPort { get; set; }
        public long? UserId { get; set; }
        public string BookingApiKey { get; set; }
        public long? RefContactRole { get; set; }

        /// <summary>
        /// Fields run together without separators: Code "C1", Description "D", active, RefPort 7
        /// and AccountNumber "A9" give "IdentityAccountUser [C1]: D 7A9".
        /// </summary>
        public override string ToString()
        {
            return string.Format("IdentityAccountUser [{0}]: {1} {2}{3}{4}", Code, Description, IsActive ? "" : " Not Active", RefPort, AccountNumber);
        }
    }
}
