using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Parameter passed for GetAddresses
    /// </summary>
    [DataContract]
    public class AddressModel
    {
        /// <summary>
        /// Gets or sets the identifiers.
        /// The (suburb) Ids.
        /// </summary>
        /// <value>The identifiers.</value>
        [DataMember]
        public int[] Ids { get; set; }
    }
}
