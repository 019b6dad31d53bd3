using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Minimal vehicle reference holding only an id and a code.
    /// </summary>
    [DataContract]
    public class VehicleModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; }) 
        //otherwise converting objectResult to VehicleModel will have too many conversion steps.

        #region Properties

        [DataMember]
        public long? Id { set; get; }
        [DataMember]
        public String Code { set; get; }

        #endregion

    }
}
