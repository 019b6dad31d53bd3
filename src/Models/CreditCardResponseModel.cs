using System;
using System.Runtime.Serialization;


namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Gateway transaction response, tied to a card by CreditCardId and to a booking by BookingId.
    /// </summary>
    [DataContract]
    public class CreditCardResponseModel
    {
        /// <summary>
        /// Transaction response id.
        /// </summary>
        /// <value>The identifier.</value>
        [DataMember]
        public long? Id { get; set; }

        /// <summary>
        /// Model dependent Id.
        /// </summary>
        /// <value>The credit card identifier.</value>
        [DataMember]
        public long? CreditCardId { get; set; }

        /// <summary>
        /// Model dependent Id.
        /// </summary>
        /// <value>The booking identifier.</value>
        [DataMember]
        public long? BookingId { get; set; }

        /// <summary>
        /// Transaction Id created by Gateway.
        /// </summary>
        [DataMember]
        public string txnID { get; set; }

        /// <summary>
        /// Transaction status code.
        /// </summary>
        [DataMember]
        public string responseCode { get; set; }

        /// <summary>
        /// Property names here are lower camel case, so the serialised names take this casing.
        /// </summary>
        [DataMember]
        public string responseText { get; set; }

        [DataMember]
        public string statusCode { get; set; }

        [DataMember]
        public string statusDescription { get; set; }

        /// <summary>
        /// Overall outcome. Read it together with responseCode and statusCode for the details.
        /// </summary>
        [DataMember]
        public bool successful { get; set; }

        [DataMember]
        public DateTime? settlementDate { get; set; }

        [DataMember]
        public string messageID { get; set; }

        [DataMember]
        public string messageTimestamp { get; set; }

        /// <summary>
        /// PAN is part of the contract. PANEncrypt below has no [DataMember] and is not serialised.
        /// </summary>
        [DataMember]
        public string PAN { get; set; }

        [DataMember]
        public DateTime? TransactionDate { get; set; }

        [DataMember]
        public decimal? TransactionAmount { get; set; }

        [DataMember]
        public long? BatchId { get; set; }

        [DataMember]
        public string OrderId { get; set; }

        /// <summary>
        /// Gets or sets the credit card number encrypt.
        /// </summary>
        /// <value>The credit card number encrypt.</value>
        public string PANEncrypt { get; set; }
    }
}
