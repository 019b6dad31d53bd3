using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models.BodyModels
{
    /// <summary>
    /// Body for SaveClientContact service
    /// </summary>
    [DataContract]
    public class SaveClientContactBodyModel
    {
        /// <summary>
        /// Internal database Id
        /// </summary>
        [DataMember]
        public long? Id { get; set; }

        /// <summary>
        /// Reference to client
        /// </summary>
        [DataMember]
        [Required(ErrorMessage = "RefClient is required")]
        [Range(1, long.MaxValue, ErrorMessage = "RefClient must be a positive number")]
        public long? RefClient { get; set; }

        /// <summary>
        /// Reference to contact title
        /// </summary>
        [DataMember]
        public long? RefContactTitle { get; set; }

        /// <summary>
        /// First name
        /// </summary>
        [DataMember]
        [StringLength(64, ErrorMessage = "FirstName cannot exceed 64 characters")]
        public string FirstName { get; set; }

        /// <summary>
        /// Last name
        /// </summary>
        [DataMember]
        [StringLength(64, ErrorMessage = "LastName cannot exceed 64 characters")]
        public string LastName { get; set; }

        /// <summary>
        /// Contact name
        /// </summary>
        [DataMember]
        [StringLength(100, ErrorMessage = "ContactName cannot exceed 100 characters")]
        public string ContactName { get; set; }

        /// <summary>
        /// Login username
        /// </summary>
        [DataMember]
        [StringLength(64, ErrorMessage = "Login cannot exceed 64 characters")]
        public string Login { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        [DataMember]
        [StringLength(64, ErrorMessage = "Password cannot exceed 64 characters")]
        public string Password { get; set; }

        /// <summary>
        /// Phone number
        /// </summary>
        [DataMember]
        [StringLength(64, ErrorMessage = "PhoneNo cannot exceed 64 characters")]
        public string PhoneNo { get; set; }

        /// <summary>
        /// Mobile number
        /// </summary>
        [DataMember]
        [StringLength(20, ErrorMessage = "MobileNo cannot exceed 20 characters")]
        public string MobileNo { get; set; }

        /// <summary>
        /// Email address
        /// </summary>
        [DataMember]
        [EmailAddress(ErrorMessage = "Invalid email format")]
        [StringLength(100, ErrorMessage = "Email cannot exceed 100 characters")]
        public string Email { get; set; }

        /// <summary>
        /// Fax number
        /// </summary>
        [DataMember]
        [JsonProperty("faxNo")]
        [StringLength(20, ErrorMessage = "FascimileNo cannot exceed 20 characters")]
        public string FascimileNo { get; set; }

        /// <summary>
        /// Reference to contact role
        /// </summary>
        [DataMember]
        public long? RefContactRole { get; set; }

        /// <summary>
        /// Indicates if contact is used for billing
        /// </summary>
        [DataMember]
        public bool BillingFlag { get; set; }

        /// <summary>
        /// Indicates if contact is regular
        /// </summary>
        [DataMember]
        public bool IsRegular { get; set; }

        /// <summary>
        /// Indicates whether the contact is active
        /// </summary>
        [DataMember]
        public bool IsActive { get; set; } = true;
    }
}
