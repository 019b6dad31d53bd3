using System;
using System.Collections.Generic;
using System.Web;
using System.Runtime.Serialization;
using JalneNia.CommonClasses;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Carries a vehicle type and its ordered booking points, from which toll charges are worked
    /// out for a trip.
    /// </summary>
    [DataContract]
    public class TollChargesModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; }) 
        //otherwise converting objectResult to TollChargesModel will have too many conversion steps.
        
        #region Properties

        [DataMember]
        public Int64 VehicleTypeId { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new instance can be filled without a null check first.
        /// </summary>
        private List<BookingPoint> m_TollBookingPointList = new List<BookingPoint>();
        [DataMember]
        public List<BookingPoint> TollBookingPointList 
        { 
            get 
            {
                return m_TollBookingPointList;
            }

            // Assigning null replaces the list, after which the getter returns null rather than an
            // empty list.
            set 
            { 
                m_TollBookingPointList = value;
            }
        }

        #endregion

        #region Constructors

        public TollChargesModel()
        {
        }

        #endregion
    }
}
