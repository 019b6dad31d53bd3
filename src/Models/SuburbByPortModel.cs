using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Suburb as listed for a port, with its state description.
    /// </summary>
    [DataContract]
    public class SuburbByPortModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; }) 
        //otherwise converting objectResult to SuburbByPortModel will have too many conversion steps.

        #region Properties

        [DataMember]
        public long? Id { set; get; }
        [DataMember]
        public String Suburb { set; get; }

        [DataMember]
        public String PostCode { set; get; }

        [DataMember]
        public String StateDescription { set; get; }
        #endregion

        #region Methods

        public override string ToString()
        {
            // For example, a suburb with postcode 2000 and a state prints as "Suburb 2000 State";
            // a null part leaves an empty slot.
            return String.Format("{0} {1} {2}", Suburb, PostCode, StateDescription);
        }

        #endregion
    }
}
