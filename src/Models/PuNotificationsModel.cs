/*
 * Represents a user's push-notification subscription from a device. The subscription levels are
 * stored as one bracketed, comma-separated string and exposed as an array.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// The model that would represent a PUSH NOTIFICATION from the Web Or mobile App
    /// </summary>
    [DataContract]
    public class PuNotificationsModel
    {
        #region DatContract

        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public long UserId { get; set; }

        [DataMember]
        public string DeviceInformation { get; set; }
        /// <summary>
        /// Not a DataMember, so only the parsed SubscriptionLevel array is serialized from it.
        /// </summary>
        public string SubscriptionLevels { get; set; }

        [DataMember]
        public string[] SubscriptionLevel
        {
            get
            {
                if (!string.IsNullOrEmpty(this.SubscriptionLevels))
                {
                    // Strips leading '[' and trailing ']' characters, then splits on commas
                    // without trimming spaces. "[a,b]" gives {"a","b"}, "[a, b]" gives {"a"," b"},
                    // and "[]" gives one empty string. Null or empty input returns null.
                    return SubscriptionLevels.TrimStart('[').TrimEnd(']').Split(',');
                }
                else
                {
                    return null;
                }
            }
        }


        [DataMember]
        public string SubscriptionStatus { get; set; }

        #endregion
    }
}
