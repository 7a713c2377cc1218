/*
 * Entry point. It starts the proxy service thread, then chooses a mode from the arguments. The
 * first argument starting with /config opens the configuration dialog with saving disabled and
 * exits with 0 once it closes. With no such argument, the RelayingProxy main window runs until
 * closed, after which the service thread is stopped. Any exception is logged and the process
 * returns -1.
 */
using System;
using System.Windows.Forms;
using Midaro.ServiceConnector.Windows;

namespace Midaro.ServiceConnector {
    public class Program {

        [STAThread]
        static int Main(string[] args) {

            try {

                ProxyService service = new ProxyService();
                service.StartServiceThread();

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // Only the first argument beginning with /config takes effect, because the loop
                // returns after showing the dialog.
                foreach(string arg in args) {
                    if(arg.StartsWith("/config", StringComparison.OrdinalIgnoreCase)) {

                        Windows.Configuration config = new Windows.Configuration();

                        config.Initialize(service);
                        config.SaveSettingsDisabled = true;
                        // "/config:loc=XxY" opens the dialog where the dialog that restarted the program was.
                        if(arg.StartsWith("/config:loc=", StringComparison.OrdinalIgnoreCase)) {
                            // For example, "/config:loc=100x200" splits on 'x' into "100" and
                            // "200", which places the dialog at (100, 200). A missing or
                            // non-numeric part throws and reaches the catch.
                            string[] location = arg.Substring("/config:loc=".Length).Split('x');
                            config.StartPosition = FormStartPosition.Manual;
                            config.Location = new System.Drawing.Point(int.Parse(location[0]), int.Parse(location[1]));
                        }
                        config.ShowDialog();

                        // don't start service in configuration mode
                        return 0;
                    }
                }

                FormBase window = new RelayingProxy();  
                window.Initialize(service);
                Application.Run(window);

                // Runs after the main window closes, asking the service to stop as an external
                // request.
                service.StopServiceThread(internalRequest: false);

                return 0;

            } catch(Exception error) {
                // The catch covers both modes, including a malformed location argument.
                Log.Error("Unhandled exception thrown: {0}", error);
                return -1;
            }
        }
    }
}
