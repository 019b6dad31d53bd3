/*
 * Represents a supplier booking: header fields such as number, vehicle type, pax, dates, account
 * and status, plus three child collections for passengers, booking points and requests. Each
 * collection is backed by a private field that starts as an empty list on a new instance, and each
 * property setter replaces the list as a whole. The child models carry their own BookingId values,
 * and nothing here fills them in or checks them against this BookingId.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class SupplierBookingModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; }) 
        //otherwise converting objectResult to SupplierBookingModel will have too many conversion steps.

        #region Fields

        private List<SupplierBookingPassengerModel> m_BookingPassengerList = new List<SupplierBookingPassengerModel>();
        /// <summary>
        /// Holds the booking points, each with a nullable LegNo; this class keeps them in whatever
        /// order they are added.
        /// </summary>
        private List<SupplierBookingPointModel> m_BookingPointList = new List<SupplierBookingPointModel>();
        private List<SupplierBookingRequestModel> m_BookingRequestList = new List<SupplierBookingRequestModel>();

        #endregion

        #region Constructor

        #endregion

        #region Properties
        [DataMember]
        public Int64? BookingId { set; get; }

        [DataMember]
        public String BookingNumber { set; get; }

        [DataMember]
        public String VehicleTypeDescription { set; get; }

        [DataMember]
        public Int32 NoOfPax { set; get; }

        /// <summary>
        /// Non-nullable like PickupTime, so an unset value reads as DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime BookingDate { set; get; }
        [DataMember]
        public Int32? NoOfBags { set; get; }
        [DataMember]
        public String ChauffeurInstructions { set; get; }
        [DataMember]
        public String ClientReferenceNo { set; get; }
        /// <summary>
        /// Plain Int32 defaulting to 0; nothing here ties it to the number of entries in
        /// BookingPointList.
        /// </summary>
        [DataMember]
        public Int32 NoOfLegs { set; get; }
        [DataMember]
        public DateTime PickupTime { set; get; }
        
        [DataMember]
        public String AccountName { set; get; }
        [DataMember]
        public String AccountNumber { set; get; }

        [DataMember]
        public String BookingStatusDescription { set; get; }

        [DataMember]
        public List<SupplierBookingPassengerModel> BookingPassengerList 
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
        public List<SupplierBookingPointModel> BookingPointList 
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
        public List<SupplierBookingRequestModel> BookingRequestList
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

        #endregion
    }
}
