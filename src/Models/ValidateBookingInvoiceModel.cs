using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Result of checking whether an invoice booking may be created.
    /// </summary>
    [DataContract]
    public class ValidateBookingInvoiceModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; }) 
        //otherwise converting objectResult to ValidateBookingInvoiceModel will have too many conversion steps.

        #region Properties

        [DataMember]
        public Boolean AllowedToCreateInvoiceBooking { set; get; }

        /// <summary>
        /// Explains the outcome, most useful when the flag is false.
        /// </summary>
        [DataMember]
        public String ValidationMessage { set; get; }

        #endregion


    }
}
