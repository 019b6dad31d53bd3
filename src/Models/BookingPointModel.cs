/*
 * Serializable data contract for one stop of a booking. It gives the location as suburb, facility,
 * state and free-text address, with contact phone, flight number, arrival time, leg number, travel
 * class and coordinates. The ids for booking, point type, suburb, facility and facility type are
 * nullable longs, some paired with a readable field such as Suburb or FacilityDescription. No
 * logic links these fields, so setting an id leaves its matching text unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class BookingPointModel
    {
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

        [DataMember]
        public int? LegNo { get; set; }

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
        /// The explicit null is the default for double? anyway, so a coordinate that is never
        /// supplied stays null rather than 0.
        /// </summary>
        [DataMember]
        public double? Longitude { get; set; } = null;

        [DataMember]
        public double? Latitude { get; set; } = null;

        [DataMember]
        public long? RefTravelClass { get; set; }
    }
}
