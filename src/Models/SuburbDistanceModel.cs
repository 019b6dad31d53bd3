using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Distance for a trip from StartSuburb to EndSuburb, broken into legs.
    /// </summary>
    [DataContract]
    public class SuburbDistanceModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; }) 
        //otherwise converting objectResult to SuburbDistanceModel will have too many conversion steps.


        #region Fields

        private List<LegDistanceModel> m_travelDistanceList = new List<LegDistanceModel>();

        #endregion
        #region Properties
        /// <summary>
        /// Has no DataMember attribute, so it is not exchanged in the contract.
        /// </summary>
        public string delimitedSuburbId { get; set; }
            
        [DataMember]
        public List<LegDistanceModel> travelDistanceList 
        {
            get
            {
                return m_travelDistanceList;
            }
            // Assigning null replaces the list, after which the getter returns null.
            set
            {
                m_travelDistanceList = value;
            }
        }


        [DataMember]
        public string StartSuburb { get; set; }

        [DataMember]
        public string EndSuburb { get; set; }

        /// <summary>
        /// Whole-number total, kept separately from the leg list; nothing here ties it to the sum
        /// of the leg distances.
        /// </summary>
        [DataMember]
        public int TotalDistance { get; set; }
        #endregion
    }
}
