/*
 * Serializable payload that pairs a nullable booking id with the sundry lines to save for that
 * booking.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class SaveBookingSundryModel
    {
        /// <summary>
        /// The list starts empty, so a new instance has a list rather than null. The setter still
        /// stores whatever it is given, including null.
        /// </summary>
        private List<BookingSundryListModel> m_BookingSundryList = new List<BookingSundryListModel>();

        [DataMember]
        public long? BookingId { get; set; }

        [DataMember]
        public List<BookingSundryListModel> BookingSundryList { get { return m_BookingSundryList; } set { m_BookingSundryList = value; } }
    }
}
