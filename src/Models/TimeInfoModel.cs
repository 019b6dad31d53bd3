using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Time zone settings for one port.
    /// </summary>
    [DataContract]
    public class TimeInfoModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; }) 
        //otherwise converting objectResult to TimeInfoModel will have too many conversion steps.

        #region Properties

        [DataMember]
        public long? PortId { set; get; }
        [DataMember]
        public String TimeZone { set; get; }

        /// <summary>
        /// Kept as text, exactly as received; no parsing is done here.
        /// </summary>
        [DataMember]
        public String UtcOffSet { set; get; }
        #endregion
    }
}
