/*
 * Carries one account's login, name and contact details as a data contract. Because it derives
 * from BaseBodyModel, a serialized instance also carries BookingApiKey.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    #region Account Login
    [DataContract]
    public class AccountLogin : BaseBodyModel
    {
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// Nullable, so an account with no client link serializes ClientId as null rather than 0,
        /// and DateOfBirth below behaves the same way.
        /// </summary>
        [DataMember]
        public long? ClientId { get; set; }
        [DataMember]
        public string PhoneNo { get; set; }
        [DataMember]
        public string MobileNo { get; set; }
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public string ContactName { get; set; }
        [DataMember]
        public string Login { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string LastName { get; set; }
        [DataMember]
        public DateTime? DateOfBirth { get; set; }
        [DataMember]
        public string AccountType { get; set; }
    }
    #endregion

}
