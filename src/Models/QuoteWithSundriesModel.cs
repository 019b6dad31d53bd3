/*
 * Describes one vehicle quote: a price, its additional charges, capacity text, a levy, a rate
 * type, suburb ids and a currency code.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;
using System.ComponentModel.DataAnnotations;
using JalneNia.CommonClasses;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class QuoteWithSundriesModel
    {
        /// <summary>
        /// Has no initializer, so AdditionalCharges is null until assigned, unlike the lists in
        /// BookingModel.
        /// </summary>
        private List<AdditionalCharges> m_AdditionalCharges;

      
        [DataMember]
        public long? Id { get; set; }
        /// <summary>
        /// IgnoreDataMember keeps the id out of serialized output, while the VehicleType text is
        /// still sent.
        /// </summary>
        [IgnoreDataMember]
        public long? RefVehicleType { get; set; }
        [DataMember]
        public string VehicleType { get; set; }
        [DataMember]
        public decimal PriceCost { get; set; }
        [DataMember]
        public List<AdditionalCharges> AdditionalCharges
        {
            get
            { return m_AdditionalCharges; }
            set
            { m_AdditionalCharges = value; }
        }

        [DataMember]
        public string MaxBaggage { get; set; }
        [DataMember]
        public string MaxSpace { get; set; }
        [DataMember]
        public decimal Levy { get; set; }

        /// <summary>
        /// Code that constructs the object gets "AUD". A deserializer that skips constructors, or a
        /// payload sending null, can leave it null.
        /// </summary>
        [DataMember]
        public string CurrencyCode { get; set; } = "AUD";
        [DataMember]
        public string RateType { get; set; }
        [DataMember]
        public long? startLocationSuburbId { get; set; }
        [DataMember]
        public long? endLocationSuburbId { get; set; }




    }
}
