/*
 * Carries an email and a client reference for a forgotten password request; an omitted RefClient
 * reads as 0.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class ForgotPasswordBodyModel : BaseBodyModel
    {
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public long RefClient { get; set; }
    }
}
