/*
 * Holds a user id with registration status and details text. UserId is a plain long, so it reads 0
 * when unset.
 */
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    #region Account Creation
    [DataContract]
    public class RegisterUserModel
    {
        [DataMember]
        public long UserId { get; set; }
        [DataMember]
        public string RegistrationStatus { get; set; }
        [DataMember]
        public string Details { get; set; }
    }
    #endregion



}
