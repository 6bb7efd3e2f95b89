// Stands in for ExitGames.Logging: loggers by name that write through the factory set last, also when made before it.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace ExitGames.Logging
{
    /// <summary>
    /// The library's logger interface also has Warn and Fatal calls, with their checks and format
    /// forms; this interface keeps only the members listed.
    /// </summary>
    public interface ILogger
    {
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsErrorEnabled { get; }
        void Debug(object message);
        void DebugFormat(string format, params object[] args);
        void Info(object message);
        void InfoFormat(string format, params object[] args);
        void WarnFormat(string format, params object[] args);
        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormat(string format, params object[] args);
    }

    public interface ILoggerFactory
    {
        ILogger CreateLogger(string name);
    }

    public static class LogManager
    {
        static ILoggerFactory factory;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetCurrentClassLogger()
        {
            return new Logger(new StackFrame(1).GetMethod().DeclaringType.FullName);
        }

        public static void SetLoggerFactory(ILoggerFactory loggerFactory)
        {
            factory = loggerFactory;
        }

        class Logger : ILogger
        {
            readonly string name;
            ILoggerFactory made;
            ILogger target;

            public Logger(string name)
            {
                this.name = name;
            }

            ILogger T
            {
                get
                {
                    var f = factory;
                    if (f != made)
                    {
                        target = f == null ? null : f.CreateLogger(name);
                        made = f;
                    }
                    return target;
                }
            }

            public bool IsDebugEnabled => T?.IsDebugEnabled ?? false;
            public bool IsInfoEnabled => T?.IsInfoEnabled ?? false;
            public bool IsErrorEnabled => T?.IsErrorEnabled ?? false;
            public void Debug(object message) => T?.Debug(message);
            public void DebugFormat(string format, params object[] args) => T?.DebugFormat(format, args);
            public void Info(object message) => T?.Info(message);
            public void InfoFormat(string format, params object[] args) => T?.InfoFormat(format, args);
            public void WarnFormat(string format, params object[] args) => T?.WarnFormat(format, args);
            public void Error(object message) => T?.Error(message);
            public void Error(object message, Exception exception) => T?.Error(message, exception);
            public void ErrorFormat(string format, params object[] args) => T?.ErrorFormat(format, args);
        }
    }
}
