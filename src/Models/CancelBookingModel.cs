/*
 * Extends BaseBodyModel with a booking cancellation's ids, date, reason, user, cancel number and
 * booking number. Each value is nullable or a string, so any of them may be left out of a request.
 */
using System;
using System.Runtime.Serialization;
using JalneNia.CommonClasses;

namespace JalneNia.CustomerBookingAPI.Models
{
    public class CancelBookingModel : BaseBodyModel
    {
        [DataMember]
        public long? BookingId { get; set; }

        [DataMember]
        public long? BookingStatusId { get; set; }

        [DataMember]
        public DateTime? BookingCancelDate { get; set; }

        [DataMember]
        public string CancelReason { get; set; }

        [DataMember]
        public string CancelUser { get; set; }

        [DataMember]
        public string CancelNumber { get; set; }

        [DataMember]
        public string BookingNumber { get; set; }
    }

}
