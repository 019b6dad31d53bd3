namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// One application setting, read by name.
    /// </summary>
    public class ParametersModel
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
