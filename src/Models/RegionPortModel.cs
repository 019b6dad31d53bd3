/*
 * Serializable region record with a nullable id, a code, a description and the nullable id of the
 * port it refers to.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class RegionPortModel
    {
        [DataMember] public long? Id { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public long? RefPort { get; set; }

        /// <summary>
        /// Formats the code and the description separated by one space.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}", this.Code, this.Description, this.RefPort);
        }
    }
}
