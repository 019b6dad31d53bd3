/*
 * Holds the body of a quote request: client, port and vehicle-type references, passenger and bag
 * counts, booking date, legs, distance and stops, plus lists of passengers and location booking
 * points. It has no logic of its own. Both lists are backed by private fields that start as empty
 * lists on a new instance, so code that builds a request with new can add to them at once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models.BodyModels
{
    public class GetQuoteByLatLngRequestModel : BaseBodyModel
    {
        #region Fields

        /// <summary>
        /// The property setter replaces this list outright and accepts null, so after such an
        /// assignment the getter returns null instead of an empty list.
        /// </summary>
        private List<BookingPassengerModel> m_BookingPassengerList = new List<BookingPassengerModel>();
        private List<LocationBookingPointModel> m_LocationBookingPointList = new List<LocationBookingPointModel>();

        #endregion

        #region Properties
        [DataMember]
        public long? Id { set; get; }

        [DataMember]
        public long? RefClient { set; get; }

        [DataMember]
        public long? RefPort { set; get; }

        [DataMember]
        public String RefVehicleTypeRequest { set; get; }

        /// <summary>
        /// Non-nullable, so a request that leaves it out reads as 0 rather than as missing; the
        /// same holds for NoOfLegs.
        /// </summary>
        [DataMember]
        public Int32 NoOfPax { set; get; }

        [DataMember]
        public DateTime BookingDate { set; get; }
        [DataMember]
        public Int32? NoOfBags { set; get; }
        [DataMember]
        public String ChauffeurInstructions { set; get; }
        [DataMember]
        public String ClientReferenceNo { set; get; }
        [DataMember]
        public Int32 NoOfLegs { set; get; }
        [DataMember]
        public Int32? TotalDistance { set; get; }
        [DataMember]
        public Int32? NoOfStops { set; get; }

        [DataMember]
        public List<BookingPassengerModel> BookingPassengerList
        {
            get
            {
                return m_BookingPassengerList;
            }
            set
            {
                m_BookingPassengerList = value;
            }
        }
        [DataMember]
        public List<LocationBookingPointModel> LocationBookingPointList
        {
            get
            {
                return m_LocationBookingPointList;
            }
            set
            {
                m_LocationBookingPointList = value;
            }
        }

        [DataMember]
        public string delimitedRequestId { get; set; }

        [DataMember]
        public Boolean BookByHour { get; set; }

        [DataMember]
        public DateTime? EstimatedEndTime { get; set; }
        #endregion
    }
}
