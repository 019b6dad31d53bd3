/*
 * Carries the email and account number for a forgotten client password request.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    public class ForgotClientPasswordBodyModel : BaseBodyModel
    {
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public string AccountNumber { get; set; }
    }
}
