using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Distance of one leg between two suburbs.
    /// </summary>
    [DataContract]
    public class LegDistanceModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; }) 
        //otherwise converting objectResult to LegDistanceModel will have too many conversion steps.

        #region Properties

        [DataMember]
        public Int64 FromSuburbId { get; set; }

        [DataMember]
        public String FromSuburbDescription { get; set; }

        /// <summary>
        /// The suburb ids are not nullable, so if they are left unset they go out as 0.
        /// </summary>
        [DataMember]
        public Int64 ToSuburbId { get; set; }

        [DataMember]
        public String ToSuburbDescription { get; set; }

        /// <summary>
        /// Whole number; the unit is whatever the distance source supplies.
        /// </summary>
        [DataMember]
        public Int32 Distance { get; set; }

        #endregion
    }
}
