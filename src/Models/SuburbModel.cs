using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Suburb with an optional map position.
    /// </summary>
    [DataContract]
    public class SuburbModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; }) 
        //otherwise converting objectResult to SuburbModel will have too many conversion steps.

        #region Properties

        [DataMember]
        public long? Id { set; get; }
        [DataMember]
        public String Suburb { set; get; }

        [DataMember]
        public String PostCode { set; get; }

        [DataMember]
        public String State { set; get; }

        /// <summary>
        /// Nullable so that a suburb with no coordinates is not read as the point 0,0.
        /// </summary>
        [DataMember]
        public Double? Longitude { set; get; }

        [DataMember]
        public Double? Latitude { set; get; }

        #endregion

        #region Methods

        public override string ToString()
        {
            // Same format as SuburbByPortModel, but using State instead of StateDescription.
            return String.Format("{0} {1} {2}", Suburb, PostCode, State);
        }

        #endregion

    }
}
