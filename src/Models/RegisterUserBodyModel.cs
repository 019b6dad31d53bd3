/*
 * Request body with a new user's name, email, phone, login name and password, plus a client id and
 * the inherited BookingApiKey.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    #region Account Creation
    [DataContract]
    public class RegisterUserBodyModel : BaseBodyModel
    {
     
        [DataMember]
        public Int64? Id { get; set; }
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string MiddleName { get; set; }
        [DataMember]
        public string LastName { get; set; }
        [DataMember]
        public string Phone { get; set; }
        [DataMember]
        public string LoginName { get; set; }
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// A plain long, so an omitted ClientId arrives as 0, whereas Id may be null.
        /// </summary>
        [DataMember]
        public long ClientId { get; set; }
        


    }
    #endregion



}
