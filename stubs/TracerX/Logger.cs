/*
 * Stand-in for the TracerX logging library, which no package registry serves. Only the members
 * the program calls. Each line (time, level, logger name, text) is appended to TracerX.log in the
 * program's folder.
 */
using System;
using System.IO;

namespace TracerX
{
    public class Logger
    {
        private static readonly object fileLock = new object();
        private readonly string name;

        private Logger(string name)
        {
            this.name = name;
        }

        public static Logger GetLogger(string name)
        {
            return new Logger(name);
        }

        private void Write(string level, string text)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + name + " " + text;
            lock (fileLock)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TracerX.log"), line + Environment.NewLine);
            }
        }

        public void Debug(string text)
        {
            Write("DEBUG", text);
        }

        public void Info(string text)
        {
            Write("INFO", text);
        }

        public void Warn(string text)
        {
            Write("WARN", text);
        }

        public void Error(string text)
        {
            Write("ERROR", text);
        }

        /// <summary>
        /// Logs entering a call; disposing the result logs leaving it.
        /// </summary>
        public CallEnder InfoCall(string text)
        {
            Write("INFO", "{ " + text);
            return new CallEnder(() => Write("INFO", "} " + text));
        }
    }

    public class CallEnder : IDisposable
    {
        private readonly Action onEnd;

        internal CallEnder(Action onEnd)
        {
            this.onEnd = onEnd;
        }

        public void Dispose()
        {
            onEnd();
        }
    }
}
