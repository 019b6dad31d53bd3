/*
 * Records the outcome of one payment attempt for a booking as a data contract that extends
 * BaseBodyModel. It holds the order and merchant codes, the amount, status and gateway replies,
 * and the bank transaction id.
 */
using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class ApplePayResponseModel : BaseBodyModel
    {
        [DataMember]
        public long? Id { get; set; }
        [DataMember]
        public long? BookingId { get; set; }
        [DataMember]
        public String OrderId { get; set; }
        [DataMember]
        public String MerchantCode { get; set; }
        [DataMember]
        public String Ip { get; set; }
        /// <summary>
        /// Amount is a nullable decimal, so a missing amount stays null rather than becoming 0.
        /// </summary>
        [DataMember]
        public Decimal? Amount { get; set; }
        [DataMember]
        public String StatusCode { get; set; }
        [DataMember]
        public String StatusDescription { get; set; }
        /// <summary>
        /// Successful is a plain bool, so an omitted value reads as false. It is not derived from
        /// StatusCode or the gateway codes, and nothing here keeps them in agreement.
        /// </summary>
        [DataMember]
        public bool Successful { get; set; }
        [DataMember]
        public String BankTransactionId { get; set; }
        [DataMember]
        public String GatewayResponseCode { get; set; }
        [DataMember]
        public String GatewayResponseMessage { get; set; }
        [DataMember]
        public String ErrorCode { get; set; }
        [DataMember]
        public DateTime? CreatedAt { get; set; }
    }
}
