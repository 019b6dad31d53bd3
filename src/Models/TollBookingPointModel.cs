using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Only for Api Limk
    /// </summary>
    [DataContract]
    public class TollBookingPointModel
    {
        /// <summary>
        /// Booking point shape for the API link. Its fields match BookingPointModel except for
        /// RefTravelClass.
        /// </summary>
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public long? RefBooking { get; set; }

        [DataMember]
        public long? RefBookingPointType { get; set; }

        [DataMember]
        public long? RefSuburb { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public string AddressLine { get; set; }

        [DataMember]
        public string AddressDescription { get; set; }

        [DataMember]
        public string PhoneNo { get; set; }

        [DataMember]
        public string SpecialInstructions { get; set; }

        [DataMember]
        public string FlightNo { get; set; }

        [DataMember]
        public DateTime? ETA { get; set; }

        /// <summary>
        /// the bookingpoint leg Number
        /// 0 for source
        /// 1 for destinations
        /// </summary>
        [DataMember]
        public int? LegNo { get; set; }

        /// <summary>
        /// the facility integration ID
        /// if field is supplied then the address will try to compared with the details of the facility master for validation
        /// </summary>
        [DataMember]
        public long? RefFacility { get; set; }

        [DataMember]
        public string Suburb { get; set; }

        [DataMember]
        public string FacilityDescription { get; set; }

        [DataMember]
        public long? ExternalId { get; set; }

        [DataMember]
        public long? RefState { get; set; }

        [DataMember]
        public string FacilityCode { get; set; }

        [DataMember]
        public long? RefFacilityType { get; set; }

        [DataMember]
        public string SuburbPostCode { get; set; }

        /// <summary>
        /// Coordinates start as null, so an unset location is sent as null and not 0,0.
        /// </summary>
        [DataMember]
        public double? Longitude { get; set; } = null;

        [DataMember]
        public double? Latitude { get; set; } = null;
    }
}
