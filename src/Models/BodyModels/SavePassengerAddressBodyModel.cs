/*
 * Request body for saving a passenger address, validated through the data-annotation attributes on
 * its properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models.BodyModels
{
    /// <summary>
    /// Body for SavePassengerAddress service
    /// </summary>
    public class SavePassengerAddressBodyModel
    {
        [DataMember]
        public long? Id { get; set; }

        /// <summary>
        /// Required rejects a missing value and Range rejects zero or negatives, so only a positive
        /// reference passes; RefSuburb below follows the same rule.
        /// </summary>
        [DataMember]
        [Required(ErrorMessage = "RefPassenger is required")]
        [Range(1, long.MaxValue, ErrorMessage = "RefPassenger must be a positive number")]
        public long? RefPassenger { get; set; }

        /// <summary>
        /// Null passes StringLength, so both address text fields are optional but capped at 128
        /// characters.
        /// </summary>
        [DataMember]
        [StringLength(128, ErrorMessage = "AddressDescription cannot exceed 128 characters")]
        public string AddressDescription { get; set; }

        [DataMember]
        [StringLength(128, ErrorMessage = "AddressLine cannot exceed 128 characters")]
        public string AddressLine { get; set; }

        [DataMember]
        [Required(ErrorMessage = "RefSuburb is required")]
        [Range(1, long.MaxValue, ErrorMessage = "RefSuburb must be a positive number")]
        public long? RefSuburb { get; set; }

        /// <summary>
        /// Starts as true, so a body that omits this field gives an active address.
        /// </summary>
        [DataMember]
        public bool IsActive { get; set; } = true;
    }
}
