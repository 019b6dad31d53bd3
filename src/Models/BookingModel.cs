/*
 * Represents a full booking: scalar booking fields plus lists of passengers, points, requests and
 * sundries, a client and a discount. The four lists start empty, so new instances can be added to
 * without null checks, but the setters accept any value, null included. StartPoint and EndPoint
 * are computed from BookingPointList and are not data members, and assigning Client also updates
 * RefClient. Clone returns a shallow copy that shares these lists and objects with the original.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class BookingModel : BaseBodyModel
    {
        /// <summary>
        /// A deserializer that skips field initializers, or a caller assigning null through a
        /// setter, leaves these lists null.
        /// </summary>
        private List<BookingPassengerModel> m_BookingPassengerList = new List<BookingPassengerModel>();
        private List<BookingPointModel> m_BookingPointList = new List<BookingPointModel>();
        private List<BookingRequestModel> m_BookingRequestList = new List<BookingRequestModel>();
        private List<BookingSundryListModel> m_BookingSundryList = new List<BookingSundryListModel>();
        /// <summary>
        /// Client and Discount have no initializer, so they stay null until assigned.
        /// </summary>
        private ClientModel m_Client;
        private DiscountModel m_Discount;

        [DataMember]
        public Int64? Id { get; set; }
        [DataMember]
        public string BookingNumber { get; set; }
        [DataMember]
        public Int64? RefBookingType { get; set; }
        [DataMember]
        public Int64? RefClient { get; set; }
        [DataMember]
        public string AccountNo { get; set; }
        [DataMember]
        public decimal ExcessAmount { get; set; }
        [DataMember]
        public Int64? RefPort { get; set; }
        [DataMember]
        public Int64? RefVehicleTypeRequest { get; set; }

        /// <summary>
        /// IsActive can be null. EtgFlag, CheckedBaggage and the other plain bools read false when
        /// they are absent.
        /// </summary>
        [DataMember]
        public bool? IsActive { get; set; }

        [DataMember]
        public int NoOfPax { get; set; }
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
        public Int64? RefUser { get; set; }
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
        /// The getter hands out the instance's own list rather than a copy, so changes made through
        /// it show up in the booking.
        /// </summary>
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

        /// <summary>
        /// Find scans BookingPointList in order and returns the first point whose
        /// RefBookingPointType is 1, or the default value if none matches. If two points have type
        /// 1, the earlier one wins. Reading this throws if BookingPointList has been set to null.
        /// </summary>
        public BookingPointModel StartPoint
        {
            get
            {
                return BookingPointList.Find(delegate (BookingPointModel bp)
                {
                    return bp.RefBookingPointType == 1;
                });
            }
        }

        /// <summary>
        /// Same search as StartPoint but for type 2. A list holding only type-1 points gives the
        /// default value here.
        /// </summary>
        public BookingPointModel EndPoint
        {
            get
            {
                return BookingPointList.Find(delegate (BookingPointModel bp)
                {
                    return bp.RefBookingPointType == 2;
                });
            }
        }
        [DataMember]
        public List<BookingRequestModel> BookingRequestList
        {
            get
            {
                return m_BookingRequestList;

            }
            set
            {
                m_BookingRequestList = value;
            }
        }
        [DataMember]
        public List<BookingSundryListModel> BookingSundryList
        {
            get
            {
                return m_BookingSundryList;
            }
            set
            {
                m_BookingSundryList = value;
            }
        }
        /// <summary>
        /// Whichever of Client and RefClient is assigned last decides RefClient, so the member
        /// order matters during deserialization. For example, assigning a Client whose Id is 42
        /// turns a RefClient of 7 into 42.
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
                // A null client, or one without an Id, leaves RefClient as it is.
                RefClient = m_Client?.Id ?? RefClient;
            }
        }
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
        public Int32? NoOfStops { get; set; }

        [DataMember]
        public bool EtgFlag { get; set; }

        [DataMember]
        public Int64? RefCreditCard { get; set; }

        [DataMember]
        public string ContactRequester { get; set; }
        [DataMember]
        public string ContactRequesterPhone { get; set; }
        [DataMember]
        public string ContactRequesterEmail { get; set; }

        [DataMember]
        public Int64? RefRegionPort { get; set; }

        [DataMember]
        public Int64? RefBookingStatus { get; set; }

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
        public Int64? ExternalId { get; set; }

        [DataMember]
        public string GroupNumber { get; set; }

        [DataMember]
        public Int32? TotalDistance { get; set; }

        [DataMember]
        public Int64? UserId { get; set; }

        [DataMember]
        public Int64? CostCenterId { get; set; }

        [DataMember]
        public Boolean IsLevyApplied { get; set; }

        [DataMember]
        public decimal LevyAmount { get; set; }

        [DataMember]
        public Int64? BookingSourceId { get; set; }

        [DataMember]
        public decimal QuoteToClient { get; set; }
        [DataMember]
        public Boolean BookByHour { get; set; }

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

        [DataMember]
        public bool IsQuote { get; set; }

        [DataMember]
        public bool QuoteJob { get; set; }
        /// <summary>
        /// Has no DataMember attribute, so it is outside the data contract and stays null unless
        /// code sets it.
        /// </summary>
        public BookingModel MasterBooking { get; set; }

        /// <summary>
        /// MemberwiseClone copies the fields shallowly. The copy shares the four lists, Client,
        /// Discount and MasterBooking with the original, so a passenger added through one appears
        /// in both, while values such as NoOfPax are copied independently. The result is typed
        /// object and must be cast back.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
