/*
 * Defines two types. One is a request body with an app name, user name and password plus the
 * inherited BookingApiKey. The other holds AppId and AppKey strings and carries no API key.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class RegisterAppBodyModel : BaseBodyModel
    {
        [DataMember]
        public Int64? Id { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string AppName { get; set; }
        [DataMember]
        public string Password { get; set; }

    }

    

    [DataContract]
    public class RegisterAppModel
    {
        [DataMember]
        public string AppId { get; set; }
        [DataMember]
        public string AppKey { get; set; }
    }





}
