/*
 * Serializable request lookup with a nullable id, description and code. When one is assigned to
 * BookingRequestModel.Request, its Id is copied into RefRequest.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class RequestModel
    {
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Code { get; set; }

        /// <summary>
        /// Formats the code, then a space, then the description.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}", this.Code, this.Description);
        }
    }
}
