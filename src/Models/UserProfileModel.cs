using System.Collections.Generic;
using System.Web;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Model to store details of user which is login
    /// </summary>
    [DataContract]
    public class UserProfileModel
    {
        #region Fields

        /// <summary>
        /// Starts empty, so a profile with no subscriptions serialises an empty list rather than a
        /// missing one.
        /// </summary>
        private List<PuNotificationsModel> m_PushNotificationList = new List<PuNotificationsModel>();
        #endregion

        #region Properties

        /// <summary>
        /// User Id
        /// </summary>
        [DataMember]
        public string UserId { get; set; }

        /// <summary>
        /// Passenger Id
        /// </summary>
        [DataMember]
        public string PassengerId { get; set; }
        /// <summary>
        /// Email id of the user
        /// </summary>
        [DataMember]
        public string Email { get; set; }
        /// <summary>
        /// First Name
        /// </summary>
        [DataMember]
        public string FirstName { get; set; }
        /// <summary>
        /// LastName
        /// </summary>
        [DataMember]
        public string LastName { get; set; }
        /// <summary>
        /// middle name 
        /// </summary>
        [DataMember]
        public string MiddleName { get; set; }
        /// <summary>
        /// User contact no.
        /// </summary>
        [DataMember]
        public string Phone { get; set; }

        /// <summary>
        /// PaymentMethod, Cards and Addresses are plain strings, so any structure inside them is
        /// left to the code that reads and writes them.
        /// </summary>
        [DataMember]
        public string PaymentMethod { get; set; }

        [DataMember]
        public string Cards { get; set; }

        [DataMember]
        public string Addresses { get; set; }

        /// <summary>
        /// Passenger push notification list
        /// </summary>
        [DataMember]
        public List<PuNotificationsModel> PushNotificationSubscriptions 
        { 
            get 
            {
                return m_PushNotificationList;
            }
            // Assigning null replaces the list, after which the getter returns null.
            set 
            {
                m_PushNotificationList = value;
            }
        }

        #endregion
    }
}
