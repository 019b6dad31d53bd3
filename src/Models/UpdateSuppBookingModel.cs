using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Supplier-side details added to an existing booking, which is identified by BookingNumber.
    /// </summary>
    [DataContract]
    public class UpdateSuppBookingModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; }) 
        //otherwise converting objectResult to UpdateSuppBookingModel will have too many conversion steps.

        #region Properties

        [DataMember]
        public String BookingNumber { set; get; }
        
        [DataMember]
        public String SupplierConfirmationNo { set; get; }

        /// <summary>
        /// Null means no offload cost was sent, which is different from a cost of zero.
        /// </summary>
        [DataMember]
        public Decimal? OffloadCost { set; get; }

        [DataMember]
        public String DriverName { set; get; }

        [DataMember]
        public String DriverMobileNumber { set; get; }

        [DataMember]
        public String RegoNumber { set; get; }

        /// <summary>
        /// Not nullable, so if it is left unset it goes out as false.
        /// </summary>
        [DataMember]
        public Boolean Viewed { set; get; }
        #endregion
    }
}
