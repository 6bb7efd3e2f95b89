// Stands in for ExitGames.Logging.Log4Net: hands the loggers' output on to log4net.
using System;
using log4net;

namespace ExitGames.Logging.Log4Net
{
    public class Log4NetLoggerFactory : ILoggerFactory
    {
        public static readonly Log4NetLoggerFactory Instance = new Log4NetLoggerFactory();

        public ILogger CreateLogger(string name)
        {
            return new Log4NetLogger(log4net.LogManager.GetLogger(typeof(Log4NetLoggerFactory).Assembly, name));
        }

        class Log4NetLogger : ILogger
        {
            readonly ILog log;

            public Log4NetLogger(ILog log)
            {
                this.log = log;
            }

            public bool IsDebugEnabled => log.IsDebugEnabled;
            public bool IsInfoEnabled => log.IsInfoEnabled;
            public bool IsErrorEnabled => log.IsErrorEnabled;
            public void Debug(object message) => log.Debug(message);
            public void DebugFormat(string format, params object[] args) => log.DebugFormat(format, args);
            public void Info(object message) => log.Info(message);
            public void InfoFormat(string format, params object[] args) => log.InfoFormat(format, args);
            public void WarnFormat(string format, params object[] args) => log.WarnFormat(format, args);
            public void Error(object message) => log.Error(message);
            public void Error(object message, Exception exception) => log.Error(message, exception);
            public void ErrorFormat(string format, params object[] args) => log.ErrorFormat(format, args);
        }
    }
}
