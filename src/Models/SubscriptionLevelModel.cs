/*
 * Holds the id and description of a subscription level.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    #region Subcription Level
    [DataContract]
    public class SubscriptionLevelModel
    {
        [DataMember]
        public Int64? Id { get; set; }
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Formats only Description, so Id never appears and a null Description gives an empty
        /// string.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}", Description);
        }

    }
    #endregion



}
