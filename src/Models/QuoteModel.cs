using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// One priced option for a requested vehicle type.
    /// </summary>
    [DataContract]
    public class QuoteModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; }) 
        //otherwise converting objectResult to QuoteModel will have too many conversion steps.

        #region Fields

        VehicleTypeModel m_VehicleType;
        #endregion

        #region Properties

        [DataMember]
        public long? Id { set; get; }

        [DataMember]
        public long? RefVehicleType { set; get; }

        

        [DataMember]
        public String PriceCalculationMethod { set; get; }

        [DataMember]
        public Decimal PriceCost { set; get; }

        [DataMember]
        public Int64? RefChargeStatus { set; get; }

        /// <summary>
        /// Has no DataMember attribute, so it is not part of the contract; RefVehicleType carries
        /// the id instead.
        /// </summary>
        public VehicleTypeModel VehicleType { 
            set
            {
                if (value == null)
                {
                    // Null is rejected before anything is stored, so a failed set leaves both the
                    // field and RefVehicleType unchanged.
                    throw new NullReferenceException("VehicleType can't be null.");
                }
                else
                {
                    if (value.Id.HasValue == false)
                    {
                        throw new InvalidOperationException("VehicleType must have an ID.");
                    }
                }

                this.m_VehicleType = value;

                // Keeps RefVehicleType equal to the type's id; setting RefVehicleType directly
                // afterwards can make the two differ.
                this.RefVehicleType = m_VehicleType.Id.Value;
            }
            get
            {
                return this.m_VehicleType;
            }
        }

        [DataMember]
        public Decimal Levy { set; get; }

        [DataMember]
        public String RateType { set; get; }

        #endregion
    }
}
