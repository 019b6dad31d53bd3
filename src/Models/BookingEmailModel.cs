/*
 * Asks for emails about one booking, with one bool flag per recipient group and free text in
 * EmailExtra; extends BaseBodyModel.
 */
using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class BookingEmailModel: BaseBodyModel
    {
        [DataMember]
        public long BookingId { get; set; }
        /// <summary>
        /// Each flag is a plain bool, so any flag left out of the payload reads as false.
        /// </summary>
        [DataMember]
        public bool EmailToClient { get; set; }
        [DataMember]
        public bool EmailToOther { get; set; }
        [DataMember]
        public bool EmailToPassenger { get; set; }
        [DataMember]
        public bool EmailToSupplier { get; set; }
        [DataMember]
        public String EmailExtra { get; set; }
    }
}
