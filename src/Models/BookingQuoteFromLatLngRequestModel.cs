/*
 * Carries a booking quote request as a data contract: booking details, nullable references to
 * related records, pricing and levy fields, and four lists of passengers, points, requests and
 * sundries held in private backing fields. Most members are plain auto-properties, and only the
 * Client setter does extra work, copying the client's Id into RefClient. New instances start with
 * empty lists. DataContractSerializer does not run constructors or field initializers, so a list
 * missing from a payload it reads stays null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{

    [DataContract]
    public class BookingQuoteFromLatLngRequestModel : BaseBodyModel
    {
        /// <summary>
        /// This is a public field, not a property, and a list separate from BookingPointList. It
        /// has no initializer, so it is null until it is assigned or read from a payload.
        /// </summary>
        [DataMember]
        public List<LocationBookingPointModel> BookingPointLocationList;
        #region Data Members

        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public string BookingNumber { get; set; }

        [DataMember]
        public long? RefBookingType { get; set; }

        [DataMember]
        public long? RefClient { get; set; }

        [DataMember]
        public long? RefPort { get; set; }

        [DataMember]
        public long? RefVehicleTypeRequest { get; set; }

        [DataMember]
        public bool? IsActive { get; set; }

        /// <summary>
        /// NoOfPax, BookingDate and NoOfLegs are non-nullable, so omitted values read as 0 or
        /// DateTime.MinValue. Nothing here relates them to the counts of the lists.
        /// </summary>
        [DataMember]
        public int NoOfPax { get; set; }

        [DataMember]
        public DateTime BookingDate { get; set; }

        [DataMember]
        public long? NoOfCarryOn { get; set; }

        [DataMember]
        public int? NoOfBags { get; set; }

        [DataMember]
        public string ChauffeurInstructions { get; set; }

        [DataMember]
        public string ClientReferenceNo { get; set; }

        [DataMember]
        public string ClientReferenceNo2 { get; set; }

        [DataMember]
        public long? RefUser { get; set; }
        [DataMember]
        public int NoOfLegs { get; set; }

        [DataMember]
        public DateTime? AppointmentDate { get; set; }

        [DataMember]
        public DateTime? BookingStatusDate { get; set; }

        [DataMember]
        public string Username { get; set; }


        [DataMember]
        public string delimitedRequestId { get; set; }

        [DataMember]
        public string BookingPaxEmail { get; set; }
        [DataMember]
        public string BookingPaxContact { get; set; }

        /// <summary>
        /// The getter and setter pass straight through to the backing field, so a caller can
        /// replace the list with null or have two instances share one list.
        /// </summary>
        [DataMember]
        public List<BookingPassengerModel> BookingPassengerList
        {
            get { return m_BookingPassengerList; }
            set { m_BookingPassengerList = value; }
        }
        [DataMember]
        public List<LocationBookingPointModel> BookingPointList
        {
            get { return m_BookingPointList; }
            set { m_BookingPointList = value; }
        }

        [DataMember]
        public List<BookingRequestModel> BookingRequestList
        {
            get { return m_BookingRequestList; }
            set { m_BookingRequestList = value; }
        }

        [DataMember]
        public List<BookingSundryListModel> BookingSundryList
        {
            get { return m_BookingSundryList; }
            set { m_BookingSundryList = value; }
        }

        /// <summary>
        /// Example: assigning a client with Id 42 sets RefClient to 42; when RefClient is 7,
        /// assigning null or a client whose Id is null keeps 7.
        /// </summary>
        [DataMember]
        public ClientModel Client
        {
            get
            {
                return m_Client;
            }
            set
            {
                m_Client = value;
                // A null client, or one without an Id, leaves RefClient as it is. Setting RefClient
                // afterwards can make it differ from Client.Id.
                RefClient = m_Client?.Id ?? RefClient;
            }
        }

        /// <summary>
        /// Unlike Client, Discount only stores the value and changes no other member.
        /// </summary>
        [DataMember]
        public DiscountModel Discount
        {
            get
            {
                return m_Discount;
            }
            set
            {
                m_Discount = value;
            }
        }

        [DataMember]
        public int? NoOfStops { get; set; }

        [DataMember]
        public bool EtgFlag { get; set; }

        [DataMember]
        public long? RefCreditCard { get; set; }

        [DataMember]
        public string ContactRequester { get; set; }

        [DataMember]
        public string ContactRequesterPhone { get; set; }

        [DataMember]
        public string ContactRequesterEmail { get; set; }

        [DataMember]
        public long? RefRegionPort { get; set; }

        [DataMember]
        public long? RefBookingStatus { get; set; }

        [DataMember]
        public bool CheckedBaggage { get; set; }

        [DataMember]
        public string ClientInstructions { get; set; }

        [DataMember]
        public string DispatchInstructions { get; set; }

        [DataMember]
        public string AdminInstructions { get; set; }

        [DataMember]
        public string EmailExtra { get; set; }

        [DataMember]
        public string MiscNotes { get; set; }

        [DataMember]
        public string PaxNameSign { get; set; }

        [DataMember]
        public string ExternalAccountNo { get; set; }

        [DataMember]
        public long? ExternalId { get; set; }

        [DataMember]
        public string GroupNumber { get; set; }

        [DataMember]
        public int? TotalDistance { get; set; }

        [DataMember]
        public long? UserId { get; set; }
        [DataMember]
        public long? CostCenterId { get; set; }

        /// <summary>
        /// IsLevyApplied and LevyAmount are set independently; the class does not zero the amount
        /// when the flag is false.
        /// </summary>
        [DataMember]
        public bool IsLevyApplied { get; set; }

        [DataMember]
        public decimal LevyAmount { get; set; }

        [DataMember]
        public long? BookingSourceId { get; set; }

        /// <summary>
        /// QuoteToClient is a non-nullable decimal, so an omitted quote reads as 0.
        /// AirportPickupFee below is nullable and stays null.
        /// </summary>
        [DataMember]
        public decimal QuoteToClient { get; set; }


        [DataMember]
        public bool BookByHour { get; set; }

        [DataMember]
        public DateTime? EstimatedEndTime { get; set; }

        [DataMember]
        public bool IsReturnBooking { get; set; }

        [DataMember]
        public string ReferenceBookingNumber { get; set; }


        [DataMember]
        public decimal? AirportPickupFee { get; set; }


        #endregion

        #region Data Members
        /// <summary>
        /// These back the list properties above; the initializers give each new instance empty
        /// lists to add to.
        /// </summary>
        private List<BookingPassengerModel> m_BookingPassengerList = new List<BookingPassengerModel>();
        private List<LocationBookingPointModel> m_BookingPointList = new List<LocationBookingPointModel>();
        private List<BookingRequestModel> m_BookingRequestList = new List<BookingRequestModel>();
        private List<BookingSundryListModel> m_BookingSundryList = new List<BookingSundryListModel>();
        /// <summary>
        /// These back Client and Discount. m_Client is written only through the Client setter, so
        /// RefClient follows each assignment of it.
        /// </summary>
        private ClientModel m_Client;
        private DiscountModel m_Discount; 
        #endregion
    }
}
