using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// data model of the geographical and political entity
    /// </summary>
    [DataContract]
    public class CountryModel
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// primary key.
        /// </summary>
        /// <value>The identifier.</value>
        [DataMember]
        public long? Id { get; set; }

        /// <summary>
        /// Gets or sets the code.
        /// identifier keywords.
        /// </summary>
        /// <value>The code.</value>
        [DataMember]
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// acts as label of the model.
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
