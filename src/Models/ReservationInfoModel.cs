using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Availability notice for a date. IsBookingRestricted tells whether booking is blocked.
    /// </summary>
    [DataContract]
    public class ReservationInfoModel
    {
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public bool IsBookingRestricted { get; set; }

        /// <summary>
        /// Only Id, Message, IsBookingRestricted and Date carry [DataMember]. The time and vehicle
        /// type members below are not serialised.
        /// </summary>
        [DataMember]
        public DateTime? Date { get; set; }

        /// <summary>
        /// starttime and endtime will be depracated and will be replace with VehicleTypeIds
        /// </summary>
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// End of the restriction window, paired with StartTime.
        /// </summary>
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// store all vehicle type to avoid error during json serialization. comma separated eg 12,13
        /// </summary>
        public string VehicleTypeIds { get; set; }
    }
}
