// Stand-in for the maker's message broker client (JalneNia.MessageClasses.Standard): it only
// logs what it would broadcast. The messenger stays disabled in the settings.
using System.Reflection;
using SLib.Logger;
using SLib.TDMessage.Core;

namespace JalneNia.MessageClasses.Standard
{
    public class JalneNiaMessageClientHelper
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        public static JalneNiaMessageClientHelper Instance { get; } = new JalneNiaMessageClientHelper();

        public void InitMessenger(string provider, string brokerName, string host, int port, string user, string password)
        {
            m_Log.InfoFormat("Messenger {0} at {1}:{2} ({3})", provider, host, port, brokerName);
        }

        public void BroadcastMessage(object sender, string name, TdMessage message, string routingKey, bool flag)
        {
            m_Log.InfoFormat("Would broadcast {0} with routing key {1}", name, routingKey);
        }
    }
}
