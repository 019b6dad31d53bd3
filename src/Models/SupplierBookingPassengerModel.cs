using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Passenger on a supplier booking; BookingId links it back to its parent.
    /// </summary>
    [DataContract]
    public class SupplierBookingPassengerModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; }) 
        //otherwise converting objectResult to SupplierBookingPassengerModel will have too many conversion steps.

        #region Properties

        #region LocalProperties

        [DataMember]
        public Int64? BookingPassengerId { set; get; }
        [DataMember]
        public Int64? BookingId { set; get; }

        [DataMember]
        public String FirstName { set; get; }

        [DataMember]
        public String LastName { set; get; }
        /// <summary>
        /// Kept as text so that leading zeros and symbols in the number survive.
        /// </summary>
        [DataMember]
        public String PhoneNumber { set; get; }

        #endregion

        #endregion
    }
}
