/*
 * Carries the Id of the client whose contacts are requested, validated by data annotations.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class ClientContactsBodyModel : BaseBodyModel
    {
        /// <summary>
        /// A null Id fails [Required]; 0 or any negative value fails [Range], which lets null pass.
        /// </summary>
        [DataMember]
        [Required(ErrorMessage = "Client ID is required.")]
        [Range(1, long.MaxValue, ErrorMessage = "Client ID must be a positive number.")]
        public long? ClientId { get; set; }
    }
}
