/*
 * Airline record with an optional id, a name and an airline code.
 */
namespace JalneNia.CustomerBookingAPI.Models
{
    public class AirlineModel
    {
        public long? Id { get; set; }
        public string Name { get; set; }
        public string AirlineCode { get; set; }
    }
}
