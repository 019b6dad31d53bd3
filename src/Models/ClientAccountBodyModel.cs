/*
 * Carries the client Id for an account request, with data-annotation checks on it.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class ClientAccountBodyModel : BaseBodyModel
    {
        /// <summary>
        /// [Required] fails on null, and [Range] lets null pass but rejects 0 and negatives; for
        /// example, -5 fails with the positive-number message.
        /// </summary>
        [DataMember]
        [Required(ErrorMessage = "Client ID is required.")]
        [Range(1, long.MaxValue, ErrorMessage = "Client ID must be a positive number.")]
        public long? ClientId { get; set; }
    }
}
