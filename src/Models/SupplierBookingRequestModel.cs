using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// One special request line on a supplier booking, linked to it by BookingId.
    /// </summary>
    [DataContract]
    public class SupplierBookingRequestModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; }) 
        //otherwise converting objectResult to SupplierBookingRequestModel will have too many conversion steps.

        #region Properties

        [DataMember]
        public Int64? BookingRequestId { set; get; }
        [DataMember]
        public Int64? BookingId { set; get; }

        [DataMember]
        public String RequestDescription { set; get; }

        #endregion
    }
}
