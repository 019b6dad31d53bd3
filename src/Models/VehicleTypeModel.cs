using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Vehicle category used for quoting and seating.
    /// </summary>
    [DataContract]
    public class VehicleTypeModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; }) 
        //otherwise converting objectResult to VehicleTypeModel will have too many conversion steps.

        #region Properties

        [DataMember]
        public long? Id { set; get; }
        [DataMember]
        public String Description { set; get; }

        [DataMember]
        public String Code { set; get; }

		/// <summary>
		/// Nullable, so the capacity can be unknown.
		/// </summary>
		[DataMember]
		public long? SeatCapacity { set; get; }

        /// <summary>
        /// Has no DataMember attribute, so it stays outside the contract.
        /// </summary>
        public String TollVehicleType { set; get; }
        #endregion

        #region Methods

        /// <summary>
        /// Prints the code, then the description.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} {1}", Code, Description, SeatCapacity);
        }

        #endregion

    }
}
