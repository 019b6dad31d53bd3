/*
 * Base for request bodies that need an API key; its attributes reject a null key, an empty one, or
 * one longer than 256 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class BaseBodyModel
    {
        [DataMember]
        [Required(ErrorMessage = "API Key is required.")]
        [StringLength(256, MinimumLength = 1, ErrorMessage = "API Key must not be empty or exceed 256 characters.")]
        public string BookingApiKey { get; set; }
    }
}
