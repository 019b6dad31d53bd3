/*
 * Describes one contact of a client: name parts, phone, mobile, email and fax, status flags, login
 * details and a role reference. It has no serialization attributes apart from one JSON rename.
 */
using Newtonsoft.Json;

namespace JalneNia.CustomerBookingAPI.Models
{
    public class ClientContactModel
    {
        #region "Field Members"
        public long? Id { get; set; }
        public long? RefContactTitle { get; set; }
        public long? RefClient { get; set; }

        /// <summary>
        /// ContactName is stored alongside FirstName and LastName; nothing here builds it from them
        /// or keeps them in step.
        /// </summary>
        public string ContactName { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNo { get; set; }
        public string MobileNo { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// Json.NET reads and writes this property under the name faxNo instead of the property
        /// name.
        /// </summary>
        [JsonProperty("faxNo")]
        public string FascimileNo { get; set; }
        public bool IsActive { get; set; }
        public bool BillingFlag { get; set; }
        public bool IsRegular { get; set; }

        public string Login { get; set; }
        public string Password { get; set; }
        public long? RefContactRole { get; set; }
        #endregion
    }
}
