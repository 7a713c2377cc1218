/*
 * Provides static logging over a single log4net logger named ServiceConnector. The first use of
 * any method creates the logger and loads the log4net XML configuration. Each level offers a
 * format-string overload, and Error also accepts a plain object such as an exception.
 */
using log4net;
using log4net.Config;

namespace Midaro.ServiceConnector {
    public sealed class Log {

        static ILog _log = null;


        private static ILog InternalLogger {
            get {
                // initialize the internal logger lazily.
                if(null == _log) {
                    _log = LogManager.GetLogger("ServiceConnector");
                    // Configure reads the log4net settings from the application configuration, so
                    // output follows that file from first use onward.
                    XmlConfigurator.Configure();
                }

                return _log;
            }
        }


        
        public static void Debug(string message, params object[] args) {

            // With params, a call that passes no extra arguments gets an empty array, not null.
            // The plain branch runs only when null is passed explicitly.
            if(null == args)
                InternalLogger.Debug(message);
            else
                InternalLogger.DebugFormat(message, args);
        }


        
        public static void Info(string message, params object[] args) {

            if(null == args)
                InternalLogger.Info(message);
            else
                InternalLogger.InfoFormat(message, args);
        }



        
        public static void Error(object value) {

            InternalLogger.Error(value);
        }


       
        public static void Error(string message, params object[] args) {

            if(null == args)
                InternalLogger.Error(message);
            else
                InternalLogger.ErrorFormat(message, args);
        }
    }
}
