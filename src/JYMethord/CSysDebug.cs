/*
 * Forwards messages to a single TracerX logger named CSysDebug, with one method per log level.
 */
using TracerX;

namespace JYMethord
{
    public static class CSysDebug
    {
        private static readonly Logger Log = Logger.GetLogger("CSysDebug");

        public static void Debug(string msg)
        {
            Log.Debug(msg);
        }

        public static void LogInfo(string msg)
        {
            Log.Info(msg);
        }

        public static void LogWarn(string msg)
        {
            Log.Warn(msg);
        }

        public static void LogError(string msg)
        {
            Log.Error(msg);
        }
    }
}
