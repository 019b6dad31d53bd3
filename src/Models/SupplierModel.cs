using System;
using System.Web;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Partner supplier and the vehicle types it serves.
    /// </summary>
    [DataContract]
    public class SupplierModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; }) 
        //otherwise converting objectResult to SupplierModel will have too many conversion steps.

        #region Properties

        [DataMember]
        public long? Id { set; get; }
        [DataMember]
        public String Description { set; get; }

        [DataMember]
        public String Code { set; get; }

        /// <summary>
        /// Vehicle type ids packed into one string; the separator is set by the code that builds
        /// and splits it.
        /// </summary>
        [DataMember]
        public String VehicleTypeDelimitedIDs { set; get; }

        #endregion

        #region Methods

        public override string ToString()
        {
            // Prints the code, then the description.
            return String.Format("{0} {1}", Code, Description);
        }

        #endregion

    }
}
