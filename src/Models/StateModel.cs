using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// State Model
    /// These are Australia states
    /// </summary>
    [DataContract]
    public class StateModel
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// Primary key.
        /// </summary>
        /// <value>The identifier.</value>
        [DataMember]
        public long? Id { get; set; }

        /// <summary>
        /// Gets or sets the code.
        /// Record Identifier.
        /// </summary>
        /// <value>The code.</value>
        [DataMember]
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// Acts as the label of the record.
        /// </summary>
        /// <value>The description.</value>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Formats as "Code Description". A null part becomes empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}", this.Code, this.Description);
        }
    }
}
