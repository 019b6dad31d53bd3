// Stand-in for the maker's SLib.TDMessage.Core library (not available here): the message type
// and the messenger settings that the data provider hands to the broker client.
namespace SLib.TDMessage.Core
{
    public class TdMessage
    {
        public string Name { get; set; }
        public string RoutingKey { get; set; }
        public string GetRoutingKey() => RoutingKey ?? Name;
        public override string ToString() => Name;
    }

    public interface IMessengerSettings
    {
        bool MessengerEnabled { get; set; }
        string MessengerProvider { get; }
        string MessengerBrokerName { get; }
        string MessengerHost { get; }
        int MessengerPort { get; }
        string MessengerUser { get; }
        string MessengerPassword { get; }
    }
}
