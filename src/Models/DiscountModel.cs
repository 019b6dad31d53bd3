using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{

    /// <summary>
    /// Model data of the discount voucher.
    /// </summary>
    [DataContract]
    public class DiscountModel
    {
        /// <summary>
        /// Primary key.
        /// </summary>
        /// <value>The identifier.</value>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// Identifier , made of string character .
        /// </summary>
        /// <value>The code.</value>
        [DataMember]
        public string Code { get; set; }

        /// <summary>
        /// Foreign key refinement of the voucher type id.
        /// </summary>
        /// <value>The reference voucher type.</value>
        [DataMember]
        public long RefVoucherType { get; set; }

        /// <summary>
        /// Voucher type description i.e. PERCENT OFF , FIXED DISCOUNT etc
        /// </summary>
        /// <value>The type of the voucher.</value>
        [DataMember]
        public string VoucherType { get; set; }

        /// <summary>
        /// Actual value of the voucher type.
        /// </summary>
        /// <value>The value of the voucher.</value>
        [DataMember]
        public decimal VoucherValue { get; set; }

        /// <summary>
        /// Expected usage lifetime of the voucher .
        /// </summary>
        /// <value><c>true</c> if this instance is single use; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool IsSingleUse { get; set; }

        /// <summary>
        /// Expiry date of the voucher.
        /// </summary>
        /// <value>The expiry date.</value>
        [DataMember]
        public DateTime ExpiryDate { get; set; }
    }
}
