/*
 * Links a booking to a request by nullable ids. Request carries no DataMember attribute, so a data
 * contract serializer writes only RefRequest.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class BookingRequestModel
    {
        private RequestModel m_Request;

        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public long? RefBooking { get; set; }

        [DataMember]
        public long? RefRequest { get; set; }

        [DataMember]
        public string RequestDescription { get; set; }

        [DataMember]
        public long? ExternalId { get; set; }

        [DataMember]
        public string Code { get; set; }

        public RequestModel Request
        {
            get { return m_Request; }
            // A null request, or one without an Id, throws NullReferenceException and changes
            // nothing. Otherwise the request is stored and its Id copied, so a request with Id 7
            // sets RefRequest to 7.
            set
            {
                if (value == null)
                {
                    throw new System.NullReferenceException("Booking Request must have non-empty Request.");
                }

                if (!value.Id.HasValue)
                {
                    throw new System.NullReferenceException("Request has no Id.");
                }

                m_Request = value;
                RefRequest = value.Id.Value;
            }
        }
    }
}
