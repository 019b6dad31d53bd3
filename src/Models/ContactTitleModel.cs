/*
 * Serializable contact title lookup with a nullable id, a code and a description.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class ContactTitleModel
    {
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Joins code and description with one space, and a null part formats as empty. Code "MR"
        /// with no description gives "MR ".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}", this.Code, this.Description);
        }
    }
}
