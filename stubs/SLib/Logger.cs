// Stand-in for the maker's SLib.Logger library (not available here): the log wrapper the
// project calls, handing every call on to log4net.
using System;
using System.Globalization;

namespace SLib.Logger
{
    public interface ILogWrapper
    {
        bool IsDebugEnabled { get; }
        bool IsErrorEnabled { get; }
        void Debug(string message, bool flag = false, string methodName = null);
        void DebugFormat(string format, params object[] args);
        void InfoFormat(string format, params object[] args);
        void Warn(string message, Exception ex = null);
        void WarnFormat(string format, params object[] args);
        void Error(string message, Exception ex = null, bool flag = false, string methodName = null);
    }

    public static class LogWrapperManager
    {
        private static readonly object m_Locker = new object();
        private static bool m_Configured;

        public static ILogWrapper GetLogWrapper(Type type, object extra = null)
        {
            lock (m_Locker)
            {
                if (!m_Configured) log4net.Config.XmlConfigurator.Configure();
                m_Configured = true;
            }
            return new Log4NetWrapper(log4net.LogManager.GetLogger(type));
        }

        private class Log4NetWrapper : ILogWrapper
        {
            private readonly log4net.ILog m_Log;

            public Log4NetWrapper(log4net.ILog log) { m_Log = log; }

            public bool IsDebugEnabled => m_Log.IsDebugEnabled;
            public bool IsErrorEnabled => m_Log.IsErrorEnabled;

            public void Debug(string message, bool flag = false, string methodName = null) => m_Log.Debug(Prefix(methodName) + message);
            public void DebugFormat(string format, params object[] args) { if (m_Log.IsDebugEnabled) m_Log.Debug(Format(format, args)); }
            public void InfoFormat(string format, params object[] args) { if (m_Log.IsInfoEnabled) m_Log.Info(Format(format, args)); }
            public void Warn(string message, Exception ex = null) => m_Log.Warn(message, ex);
            public void WarnFormat(string format, params object[] args) => m_Log.Warn(Format(format, args));
            public void Error(string message, Exception ex = null, bool flag = false, string methodName = null) => m_Log.Error(Prefix(methodName) + message, ex);

            private static string Prefix(string methodName) => methodName == null ? "" : methodName + ": ";

            // Callers pass extra arguments (a trailing flag) and text with braces, so a format
            // that does not fit is logged as given with its arguments after it.
            private static string Format(string format, object[] args)
            {
                try { return string.Format(CultureInfo.InvariantCulture, format, args); }
                catch (FormatException) { return format + " " + string.Join(" ", args); }
            }
        }
    }
}
