/*
 * Static wrappers over log4net: each call gets the logger named after the given type and writes
 * one message at info, debug or error level, and Info simply routes through Log.
 */
using System;
using log4net;

namespace BravaRa
{
    public class LogHelper
    {
        public static void Log(Type t, String msg)
        {
            ILog log = LogManager.GetLogger(t);
            log.Info(msg);
        }
        public static void Info(Type t, String msg)
        {
            Log(t, msg);
        }
        public static void Debug(Type t, String msg)
        {
            ILog log = LogManager.GetLogger(t);
            log.Debug(msg);
        }
        public static void Error(Type t, String msg)
        {
            ILog log = LogManager.GetLogger(t);
            log.Error(msg);
        }
        public static void Error(Type t, Exception e)
        {
            ILog log = LogManager.GetLogger(t);
            // The exception is flattened with ToString, so its type, message and stack trace reach
            // the log as a single error string.
            log.Error(e.ToString());
        }
    }
}
