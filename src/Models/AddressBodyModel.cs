/*
 * Request body describing one address, with optional links to an address, user or passenger, an
 * Action string, and the BookingApiKey inherited from BaseBodyModel.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    #region Address
    [DataContract]
    public class AddressBodyModel : BaseBodyModel
    {
        /// <summary>
        /// AddressId, UserId and PassengerId are nullable. SuburbId and StateId are plain longs, so
        /// an omitted suburb or state arrives as 0.
        /// </summary>
        [DataMember]
        public long ? AddressId { get; set; }
        [DataMember]
        public long? UserId { get; set; }
        [DataMember]
        public long? PassengerId { get; set; }
        [DataMember]
        public string Address { get; set; }
        [DataMember]
        public long SuburbId { get; set; }
        [DataMember]
        public string Postcode { get; set; }
        [DataMember]
        public long StateId { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string Action { get; set; }

    }
    #endregion
}
