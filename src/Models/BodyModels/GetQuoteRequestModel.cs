/*
 * Holds the body of a quote request with the same fields as the lat/lng request model, plus a
 * BookingPointList and a LocalityId. It has no logic of its own. Three private list fields start
 * empty on a new instance, and their property setters swap in a whole list at a time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models.BodyModels
{
    public class GetQuoteRequestModel : BaseBodyModel
    {
        #region Fields

        private List<BookingPassengerModel> m_BookingPassengerList = new List<BookingPassengerModel>();
        private List<LocationBookingPointModel> m_LocationBookingPointList = new List<LocationBookingPointModel>();
        /// <summary>
        /// Starts empty like the other two lists, and its setter replaces it wholesale and takes
        /// null as given.
        /// </summary>
        private List<BookingPointModel> m_BookingPointList = new List<BookingPointModel>();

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

        [DataMember]
        public Int32 NoOfPax { set; get; }

        /// <summary>
        /// DateTime is a value type, so an unset date reads as DateTime.MinValue rather than null;
        /// EstimatedEndTime, by contrast, is nullable.
        /// </summary>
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
        public List<BookingPointModel> BookingPointList
        {
            get
            {
                return m_BookingPointList;
            }
            set
            {
                m_BookingPointList = value;
            }
        }

        [DataMember]
        public string delimitedRequestId { get; set; }

        [DataMember]
        public Boolean BookByHour { get; set; }

        [DataMember]
        public DateTime? EstimatedEndTime { get; set; }

        /// <summary>
        /// Nullable, so a request can leave the locality out and it stays null.
        /// </summary>
        [DataMember]
        public Int64? LocalityId { get; set; }
        #endregion
    }
}
