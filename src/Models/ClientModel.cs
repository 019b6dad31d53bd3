using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Client summary referenced from bookings.
    /// </summary>
    [DataContract]
    public class ClientModel
    {

        #region "Field Members"

        /// <summary>
        /// The booking model copies this Id into RefClient when the client is assigned; a null Id
        /// leaves RefClient as it is.
        /// </summary>
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public String Code { get; set; }

        [DataMember]
        public String Description { get; set; }

        [DataMember]
        public String AccountNo { get; set; }

        [DataMember]
        public String DefaultContactName { get; set; }

        [DataMember]
        public String DefaultContactPhone { get; set; }

        [DataMember]
        public Boolean IsActive { get; set; }

        [DataMember]
        public Boolean IsOrderNumberRequired { get; set; }

        #endregion
    }
}
