/*
 * Trace listener that forwards every Write and WriteLine to a log4net logger named after the
 * category, logging at Debug level. Every overload funnels into Write(object, string). A missing
 * category falls back to the class name, and log4net is configured from the application
 * configuration on the first write.
 */
using System;
using System.Diagnostics;
using log4net.Config;
using log4net;

namespace Midaro.ServiceConnector.Diagnostics
{
    public class Log4NetListener : TraceListener
    {
        /// <summary>
        /// Fallback logger name, the class name "Log4NetListener".
        /// </summary>
        private readonly string _defaultCategory = typeof(Log4NetListener).Name;
        private bool _isInitialized = false;

        public Log4NetListener()
        {
        }

        /// <summary>
        /// Reporting thread safety lets the trace infrastructure call the listener without taking
        /// its global lock.
        /// </summary>
        public override bool IsThreadSafe
        {
            get { return true; }
        }

        public override void Write(string message)
        {
            this.Write((object)message, null);
        }

        public override void Write(object o)
        {
            this.Write(o, null);
        }

        public override void Write(object o, string category)
        {
            if (String.IsNullOrEmpty(category))
                category = this._defaultCategory;

            if (!this._isInitialized)
            {
                // The flag is set before Configure runs, so configuration is attempted once per
                // listener even if that call throws.
                this._isInitialized = true;
                XmlConfigurator.Configure();
            }

            // Looked up by name on each call; log4net hands back the same logger for the same
            // name.
            LogManager.GetLogger(category).Debug(o);
        }

        public override void Write(string message, string category)
        {
            this.Write((object)message, category);
        }

        /// <summary>
        /// No newline is added, since each call already becomes a log event of its own.
        /// </summary>
        public override void WriteLine(string message)
        {
            this.Write(message);
        }

        public override void WriteLine(object o)
        {
            this.Write(o);
        }

        public override void WriteLine(object o, string category)
        {
            this.Write(o, category);
        }

        public override void WriteLine(string message, string category)
        {
            this.Write(message, category);
        }
    }
}
