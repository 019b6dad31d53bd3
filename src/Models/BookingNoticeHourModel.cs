/*
 * Carries a notice-hour setting for a port and vehicle type as a data contract, with both ids and
 * both readable names. The id and hour fields are nullable, so a value left unset stays distinct
 * from zero.
 */
using System.Runtime.Serialization;
using JalneNia.CommonClasses;


namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class BookingNoticeHourModel
    {
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public long? RefPort { get; set; }

        [DataMember]
        public long? RefVehicleType { get; set; }

        [DataMember]
        public bool IsAvailable { get; set; }

        [DataMember]
        public int? NewBookingHour { get; set; }

        [DataMember]
        public int? ModifyBookingHour { get; set; }

        [DataMember]
        public string VehicleType { get; set; }

        [DataMember]
        public string Port { get; set; }
    }
}
