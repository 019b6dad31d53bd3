using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Model returned as the result of booking computation.
    /// Contains sundry items, if there are any.
    /// 
    /// RESERVED.
    /// </summary>
    public class BookingSundriesModel
    {

        /// <summary>
        /// One sundry line within a booking result. Amount is not nullable, so an unset amount
        /// reads as 0.
        /// </summary>
        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public decimal Amount { get; set; }
    }
}
