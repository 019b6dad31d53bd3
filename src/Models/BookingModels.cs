/*
 * Defines the booking shapes exchanged by the API. ExcessBookingModel is the booking header: it
 * holds passengers, booking points, requests and sundries as child lists. Alongside them sit
 * scalar booking fields, a client and a discount. StartPoint and EndPoint are computed on read by
 * searching the point list for type codes 1 and 2. Setting Client also keeps RefClient in step
 * with the client's Id. The file also holds a flat location point record and a request/response
 * pair for cancelling a user by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Only members marked DataMember are serialized. StartPoint and EndPoint have no such
    /// attribute, so they are derived each time they are read and never sent.
    /// </summary>
    [DataContract]
    public class ExcessBookingModel : BaseBodyModel
    {
        /// <summary>
        /// Each child list starts empty rather than null, so callers can add to it or enumerate it
        /// at once. The setters accept any replacement list as given.
        /// </summary>
        private List<BookingPassengerModel> m_BookingPassengerList = new List<BookingPassengerModel>();

        [DataMember]
        public List<BookingPassengerModel> BookingPassengerList
        {
            get { return m_BookingPassengerList; }
            set { m_BookingPassengerList = value; }
        }

        private List<BookingPointModel> m_BookingPointList = new List<BookingPointModel>();

        [DataMember]
        public List<BookingPointModel> BookingPointList
        {
            get { return m_BookingPointList; }
            set { m_BookingPointList = value; }
        }

        public BookingPointModel StartPoint
        {
            get
            {
                // List.Find scans in list order and returns the first point whose type is 1, or
                // null when none matches. If two points are typed 1, the later one is never
                // returned. If BookingPointList has been set to null, this throws a
                // NullReferenceException.
                return BookingPointList.Find(delegate (BookingPointModel bp)
                { return bp.RefBookingPointType == 1; });
            }
        }
        public BookingPointModel EndPoint
        {
            get
            {
                // Same lookup for type 2. With points typed 1, 3 and 2, StartPoint is the first
                // point and EndPoint the third. A point of any other type is matched by neither
                // property.
                return BookingPointList.Find(delegate (BookingPointModel bp)
                { return bp.RefBookingPointType == 2; });
            }
        }

        private List<BookingRequestModel> m_BookingRequestList = new List<BookingRequestModel>();

        [DataMember]
        public List<BookingRequestModel> BookingRequestList
        {
            get { return m_BookingRequestList; }
            set { m_BookingRequestList = value; }
        }

        private List<BookingSundryListModel> m_BookingSundryList = new List<BookingSundryListModel>();

        [DataMember]
        public List<BookingSundryListModel> BookingSundryList
        {
            get { return m_BookingSundryList; }
            set { m_BookingSundryList = value; }
        }

        #region TD SERVER PROPERTIES

        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public string BookingNumber { get; set; }

        [DataMember]
        public bool CreateNew { get; set; }

        [DataMember]
        public decimal ExcessAmount { get; set; }

        [DataMember]
        public string ExcessReason { get; set; }

        /// <summary>
        /// The Ref... ids are nullable longs, so an unset reference stays null and can be told
        /// apart from an id of 0.
        /// </summary>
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
        /// NoOfPax and NoOfLegs are plain ints, so an absent value reads as 0 rather than null.
        /// </summary>
        [DataMember]
        public int NoOfPax { get; set; }

        /// <summary>
        /// BookingDate is not nullable, so if it is never set it holds DateTime.MinValue.
        /// AppointmentDate and BookingStatusDate stay null instead.
        /// </summary>
        [DataMember]
        public DateTime BookingDate { get; set; }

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
        /// <summary>
        /// This is from the client / user login
        /// </summary>
        [DataMember]
        public long? UserId { get; set; }

        [DataMember]
        public long? CostCenterId { get; set; }

        /// <summary>
        /// IsLevyApplied starts false and LevyAmount starts at 0.00. A booking built without levy
        /// data therefore carries an explicit zero levy.
        /// </summary>
        [DataMember]
        public bool IsLevyApplied { get; set; } = false;
        
        /// <summary>
        /// From Excess
        /// </summary>
        [DataMember]
        public decimal LevyAmount { get; set; } = 0.00M;

        [DataMember]
        public long? BookingSourceId { get; set; }

        /// <summary>
        /// QuoteToClient is a non-nullable decimal, so an unset quote reads as 0 and cannot be told
        /// apart from a zero quote.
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


        [DataMember]
        public long? NoOfCarryOn { get; set; }
        #endregion



        /// <summary>
        /// Backing field for Client. Assigning it directly skips the RefClient update that the
        /// Client setter performs.
        /// </summary>
        private ClientModel m_Client;

        [DataMember]
        public ClientModel Client
        {
            get { return m_Client; }
            // Assigning a client with an Id also overwrites RefClient, so set Client after any explicit
            // RefClient or the client's Id wins.
            set
            {
                m_Client = value;
                // A null client, or one without an Id, leaves RefClient as it is.
                RefClient = m_Client?.Id ?? RefClient;
            }
        }

        private DiscountModel m_Discount;

        [DataMember]
        public DiscountModel Discount
        {
            get { return m_Discount; }
            set { m_Discount = value; }
        }
    }

    /// <summary>
    /// Pairs a point's suburb/postcode text and coordinates with its reference ids. Longitude and
    /// Latitude are non-nullable doubles, so a missing coordinate reads as 0.
    /// </summary>
    public class LocationBookingPointModel
    {
        [DataMember]
        public string SuburbPostCode { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public double Latitude { get; set; }

        #region TD SERVER

        [DataMember]
        public long? RefBookingPointType { get; set; }

        [DataMember]
        public long? RefSuburb { get; set; }

        [DataMember]
        public int? LegNo { get; set; }

        [DataMember]
        public DateTime? ETA { get; set; }

        [DataMember]
        public long? RefFacility { get; set; }
        #endregion
    }

    #region CancelUserRequestModel
    /// <summary>
    /// Carries only the id of the user to cancel. UserId is a non-nullable long, so an omitted
    /// value is 0.
    /// </summary>
    [DataContract]
    public class CancelUserRequestModel : BaseBodyModel
    {
        [DataMember]
        public long UserId { get; set; }
    }
    #endregion

    #region CancelUserResponseModel
    /// <summary>
    /// Returns the same UserId together with a free-text Result.
    /// </summary>
    [DataContract]
    public class CancelUserResponseModel
    {
        [DataMember]
        public long UserId { get; set; }

        [DataMember]
        public string Result { get; set; }
    }
    #endregion
}
