/*
 * Suburb reference carrying only an optional id.
 */
namespace JalneNia.CustomerBookingAPI.Models
{
    public class Suburb
    {
        public long? Id { get; set; }
    }
}
