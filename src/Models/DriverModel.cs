using System;
using System.Web;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Driver and vehicle details, plus the last known position, sent to clients tracking a
    /// booking.
    /// </summary>
    [DataContract]
    public class DriverModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; })
        //otherwise converting objectResult to DriverModel might result to too many conversion steps.

        #region Properties

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string DriverName { get; set; }

        [DataMember]
        public string DriverMobileNumber { get; set; }

        [DataMember]
        public string RegoNumber { get; set; }

        [DataMember]
        public string DriverGPSUrl { get; set; }

        [DataMember]
        public string VehicleType { get; set; }

        [DataMember]
        public string VehicleColour { get; set; }

        [DataMember]
        public string VehicleMake { get; set; }

        [DataMember]
        public string VehicleModel { get; set; }

        [DataMember]
        public string TrackerId { get; set; }

        /// <summary>
        /// Longitude and Latitude are nullable so that a driver with no position fix can be told
        /// apart from a real position at 0,0.
        /// </summary>
        [DataMember]
        public Double? Longitude { get; set; }

        [DataMember]
        public Double? Latitude { get; set; }

        /// <summary>
        /// Lets the client judge how old the position is before trusting it.
        /// </summary>
        [DataMember]
        public DateTime? LastLocationUpdate { get; set; }

        [DataMember]
        public Int64 DriverId { get; set; }

        [DataMember]
        public string VehicleCode { get; set; }

        #endregion

        #region Methods

        /// <returns>
        /// String output of this object.
        /// </returns>
        public override string ToString()
        {
            // Joins ten fields with single spaces; a null field gives an empty slot, so separate
            // values can still sit next to each other.
            return String.Format("{0} {1} {2} {3} {4} {5} {6} {7} {8} {9}",
                                Code,
                                DriverName,
                                DriverMobileNumber,
                                RegoNumber,
                                DriverGPSUrl,
                                VehicleType,
                                VehicleColour,
                                VehicleMake,
                                VehicleModel,
                                TrackerId
                           );
        }

        #endregion
    }
}
