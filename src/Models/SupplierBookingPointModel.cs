using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Pickup, drop-off or stop on a supplier booking.
    /// </summary>
    [DataContract]
    public class SupplierBookingPointModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; }) 
        //otherwise converting objectResult to SupplierBookingPointModel will have too many conversion steps.

        #region Properties

        [DataMember]
        public Int64? BookingPointId { set; get; }
        [DataMember]
        public Int64? BookingId { set; get; }

        [DataMember]
        public String AddressLine { set; get; }

        /// <summary>
        /// Set only where the point is tied to a flight.
        /// </summary>
        [DataMember]
        public String FlightNo { set; get; }

        /// <summary>
        /// Leg this point belongs to; nullable, so a point may arrive without one.
        /// </summary>
        [DataMember]
        public Int32? LegNo { set; get; }

        [DataMember]
        public String SuburbDescription { set; get; }

        [DataMember]
        public String StateCode { set; get; }

        /// <summary>
        /// Postcode is kept as text, so leading zeros are preserved.
        /// </summary>
        [DataMember]
        public String SuburbPostcode { set; get; }

        #endregion

    }
}
