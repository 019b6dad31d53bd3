/*
 * Serializable locality record with a nullable id, a code and description, an address line and
 * description, and an instruction.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class LocalityModel
    {
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string AddressDescription { get; set; }

        [DataMember]
        public string AddressLine { get; set; }

        [DataMember]
        public string Instruction { get; set; }

        /// <summary>
        /// Returns the code and description separated by one space, leaving out the address fields
        /// and the instruction.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}", this.Code, this.Description);
        }
    }
}
