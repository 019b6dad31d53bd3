using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using JalneNia.CommonClasses;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// One card payment result from the gateway. Id serves as the reference id in the response
    /// table.
    /// </summary>
    [DataContract]
    public class CCPaymentResponseModel : BaseBodyModel
    {
        /// <summary>
        /// Payment response id that will be used
        /// as referenceid in response table.
        /// </summary>
        /// <value>The identifier.</value>
        [DataMember]
        public long? Id { get; set; }
        /// <summary>
        /// Order id shared with the card transaction response, so the two records can be matched.
        /// </summary>
        [DataMember]
        public string OrderId { get; set; }

        /// <summary>
        /// Gets or sets the merchant code.
        /// </summary>
        /// <value>The merchant code.</value>
        [DataMember]
        public string MerchantCode { get; set; }

        /// <summary>
        /// Gets or sets the customer code.
        /// </summary>
        /// <value>The customer code.</value>
        [DataMember]
        public string CustomerCode { get; set; }

        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        /// <value>The token.</value>
        [DataMember]
        public string Token { get; set; }

        /// <summary>
        /// Gets or sets the ip.
        /// </summary>
        /// <value>The ip.</value>
        [DataMember]
        public string Ip { get; set; }

        /// <summary>
        /// Gets or sets the amount.
        /// </summary>
        /// <value>The amount.</value>
        [DataMember]
        public decimal? Amount { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        [DataMember]
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the bank transaction identifier.
        /// </summary>
        /// <value>The bank transaction identifier.</value>
        [DataMember]
        public string BankTransactionId { get; set; }

        /// <summary>
        /// Gets or sets the gateway response code.
        /// </summary>
        /// <value>The gateway response code.</value>
        [DataMember]
        public string GatewayResponseCode { get; set; }

        /// <summary>
        /// Gets or sets the gateway response message.
        /// </summary>
        /// <value>The gateway response message.</value>
        [DataMember]
        public string GatewayResponseMessage { get; set; }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>The error code.</value>
        [DataMember]
        public string ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the created at.
        /// </summary>
        /// <value>The created at.</value>
        [DataMember]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// Gets or sets the crn number.
        /// </summary>
        /// <value>The crn number.</value>
        [DataMember]
        public string CRNNumber { get; set; }
    }
}
