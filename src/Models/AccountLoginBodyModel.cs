/*
 * Request body pairing an account number and password with the BookingApiKey, and that key's
 * validation attributes, inherited from BaseBodyModel.
 */
using JalneNia.CommonClasses;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    #region Account Login
    [DataContract]
    public class AccountLoginBodyModel : BaseBodyModel
    {
        [DataMember]
        public string AccountNumber { get; set; }
        [DataMember]
        public string Password { get; set; }
       

    }
    #endregion

}
