/*
 * Carries a single DelimitedSuburbId string and no API key.
 */
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class SuburbDistanceBodyModel
    {
        [DataMember]
        public string DelimitedSuburbId { get; set; }

    }
}
