/*
 * Holds one tracker position reading; the lowercase member names serialize as written, and the
 * coordinates and time stay null when absent.
 */
using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class VehicleTrackingModel
    {
        [DataMember]
        public string tracker_id { get; set; }

        [DataMember]
        public Double? lat { get; set; }

        [DataMember]
        public Double? lng { get; set; }

        [DataMember]
        public DateTime? local_time { get; set; }
    }
}
