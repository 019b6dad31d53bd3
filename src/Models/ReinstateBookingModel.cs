/*
 * Request body that extends BaseBodyModel and carries only the id of the booking to reinstate,
 * marked Required with its own error message.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using JalneNia.CommonClasses;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Reinstate Model
    /// </summary>
    public class ReinstateBookingModel : BaseBodyModel
    {
        [DataMember]
        [Required(ErrorMessage = "BookingId is required")]
        public long BookingId { get; set; }
    }

}
