/*
 * Serializable data contract for a passenger on a booking, holding ids for the client, booking,
 * passenger record and contact title, plus name, phone, email, member id and instructions. Every
 * property is a data member, and each reference id stays null when it is not sent.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class BookingPassengerModel
    {
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public long? RefClient { get; set; }

        [DataMember]
        public long? RefBooking { get; set; }

        [DataMember]
        public long? RefPassenger { get; set; }

        /// <summary>
        /// ContactTitleDesc carries readable text beside this id, and nothing here keeps the two in
        /// step.
        /// </summary>
        [DataMember]
        public long? RefContactTitle { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string PhoneNo { get; set; }

        [DataMember]
        public string ContactTitleDesc { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public bool IsPermanent { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public string SpecialInstructions { get; set; }

        [DataMember]
        public string MemberId { get; set; }

    }
}
