/*
 * Request body naming a suburb and its state as plain strings, without an API key.
 */
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class SuburbBodyModel
    {
        [DataMember]
        public string State { get; set; }
        [DataMember]
        public string Suburb { get; set; }

    }
}
