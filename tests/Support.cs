using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share the listener prefix and the stand-in's ports of the shipped configuration.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Midaro.ServiceConnector.Tests
{
    /// <summary>
    /// The remote-service stand-in from stubs/, started once for the tests that relay to it.
    /// </summary>
    public sealed class RemoteService : IDisposable
    {
        private readonly Process process;

        public RemoteService()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "stubs", "remote_service.py")))
                folder = Path.GetDirectoryName(folder);
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(folder, "stubs", "remote_service.py") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The stand-in prints one line once both of its ports listen.
            Assert.NotNull(process.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    [CollectionDefinition("remote")]
    public class RemoteCollection : ICollectionFixture<RemoteService>
    {
    }

    internal static class Relay
    {
        /// <summary>
        /// Starts the service as Program does and waits until it listens.
        /// </summary>
        public static ProxyService Start()
        {
            ProxyService service = new ProxyService();
            service.StartServiceThread();
            Ui.WaitFor(() => ((IRelayProxy)service).IsRunning);
            return service;
        }

        /// <summary>
        /// Requests the path and query from the listener; an error status is returned, not thrown.
        /// </summary>
        public static HttpWebResponse Get(string pathAndQuery)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://localhost:8085" + pathAndQuery);
            request.Timeout = 30000;
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException error) when (error.Response != null)
            {
                return (HttpWebResponse)error.Response;
            }
        }

        public static HttpStatusCode Status(HttpWebResponse response)
        {
            using (response)
                return response.StatusCode;
        }

        public static string Body(HttpWebResponse response)
        {
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }
    }

    internal static class Ui
    {
        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 400 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>
        /// Shows the form on a UI thread of its own, as Program's thread runs the main window.
        /// </summary>
        public static T Open<T>(Func<T> create) where T : Form
        {
            T form = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                form = create();
                form.Shown += (sender, e) => shown.Set();
                Application.Run(form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            Assert.True(shown.WaitOne(20000));
            return form;
        }

        /// <summary>
        /// Waits for a shown form of the type, other than the one given, and for its Load to end:
        /// the form's thread takes the invoke only then. Under Mono a form shown modally answers
        /// InvokeRequired only some time after its handle exists.
        /// </summary>
        public static T WaitForForm<T>(Form other = null) where T : Form
        {
            T form = null;
            WaitFor(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f != other && f.Visible && f.InvokeRequired)) != null);
            form.Do(() => { });
            return form;
        }

        public static void Do(this Control control, Action action)
        {
            control.Invoke(action);
        }

        public static TResult Get<TResult>(this Control control, Func<TResult> read)
        {
            return (TResult)control.Invoke(read);
        }

        public static TControl Find<TControl>(this Control control, string name) where TControl : Control
        {
            return (TControl)control.Controls.Find(name, true).Single();
        }
    }
}
