/*
 * Serializable port lookup record with a nullable id, a code, a description and a bool EtgFlag
 * that reads false when absent.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class PortModel
    {
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public bool EtgFlag { get; set; }

        /// <summary>
        /// Shows only the code and description, separated by a space; Id and EtgFlag are left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}", this.Code, this.Description);
        }
    }
}
