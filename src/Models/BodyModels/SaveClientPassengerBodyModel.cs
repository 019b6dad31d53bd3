using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models.BodyModels
{
    /// <summary>
    /// Body for SavePassenger service
    /// </summary>
    [DataContract]
    public class SaveClientPassengerBodyModel
    {
        /// <summary>
        /// Internal database Id
        /// </summary>
        [DataMember]
        public long? Id { get; set; }

        /// <summary>
        /// Unique code
        /// </summary>
        [DataMember]
        [JsonProperty("MemberId")]
        [StringLength(64, ErrorMessage = "Code cannot exceed 64 characters")]
        public string Code { get; set; }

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
        /// Phone number
        /// </summary>
        [DataMember]
        [StringLength(64, ErrorMessage = "PhoneNo cannot exceed 64 characters")]
        public string PhoneNo { get; set; }

        /// <summary>
        /// Email address
        /// </summary>
        [DataMember]
        [EmailAddress(ErrorMessage = "Invalid email format")]
        [StringLength(100, ErrorMessage = "Email cannot exceed 100 characters")]
        public string Email { get; set; }

        /// <summary>
        /// StartDate is not nullable, so a body without StartDate binds DateTime.MinValue instead
        /// of failing validation.
        /// </summary>
        [DataMember]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Json.NET reads this property as "PreferredChauffer", while the data contract keeps the
        /// member name RefChauffer. Unlike the other references, it is a string rather than a
        /// long?.
        /// </summary>
        [DataMember]
        [JsonProperty("PreferredChauffer")]
        public string RefChauffer { get; set; }

        /// <summary>
        /// Json.NET reads this property as "preferredVehicleType", while the data contract keeps
        /// RefVehicleType. It is also a string reference.
        /// </summary>
        [DataMember]
        [JsonProperty("preferredVehicleType")]
        public string RefVehicleType { get; set; }

        /// <summary>
        /// Indicates whether the passenger is permanent
        /// </summary>
        [DataMember]
        public bool IsPermanent { get; set; } = true;

        /// <summary>
        /// Indicates whether the passenger is active
        /// </summary>
        [DataMember]
        public bool IsActive { get; set; } = true;
    }
}
