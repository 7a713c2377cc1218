/*
 * Exercises the proxy's windows, each on its own UI thread opened through Ui.Open, and sends every
 * control read or change through Invoke. It covers the log window's rows, the main window's start
 * and stop buttons, the certificate trust dialog, and the configuration dialog's validation and
 * saving. The saved configuration is checked by creating SavedListener in a new AppDomain, where
 * ProxyConfiguration.Current is loaded afresh. Autostart is checked by reading the current user's
 * Run key. The finally blocks set the changed listener values back.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using Midaro.ServiceConnector.Configuration;
using Midaro.ServiceConnector.Windows;
using Xunit;

namespace Midaro.ServiceConnector.Tests
{
    /// <summary>
    /// Derives from MarshalByRefObject so that an instance created in another AppDomain is used
    /// through a proxy, and its getters read that domain's configuration rather than this one's.
    /// </summary>
    public class SavedListener : MarshalByRefObject
    {
        public int MaxConnection
        {
            get { return ProxyConfiguration.Current.Listener.MaxConnection; }
        }

        public string Address
        {
            get { return ProxyConfiguration.Current.Listener.Address; }
        }
    }

    [Collection("remote")]
    public class WindowTests
    {
        private static RelayingProxy OpenMainWindow(ProxyService service)
        {
            // Initialize runs inside the factory, on the window's own thread, before
            // Application.Run shows the window.
            return Ui.Open(() =>
            {
                RelayingProxy window = new RelayingProxy();
                window.Initialize(service);
                return window;
            });
        }

        [Fact]
        public void LogWindowAddsARowForEachHandledRequestUntilCleared()
        {
            ProxyService service = Relay.Start();
            ProxyLog log = Ui.Open(() =>
            {
                ProxyLog window = new ProxyLog();
                window.Initialize(service);
                return window;
            });
            try
            {
                ListView list = log.Find<ListView>("lvwLog");
                string body = Relay.Body(Relay.Get("/logged/path?q=1"));
                // The row may appear after the client already has its body, so the count is polled
                // instead of read once.
                Ui.WaitFor(() => log.Get(() => list.Items.Count) == 1);

                string[] row = log.Get(() => list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray());
                Assert.Matches(@"^\d\d:\d\d:\d\d\.\d\d$", row[0]);
                // After the time come the content type, the status as code and text, and the
                // body's UTF-8 byte count formatted with N0, which groups digits: under an English
                // culture, 1234 bytes reads 1,234.
                Assert.Equal(new[] { "text/plain; charset=utf-8", "200 - OK", Encoding.UTF8.GetByteCount(body).ToString("N0") }, row.Skip(1).Take(3));
                // The next two columns are durations with three decimals, such as 0.015.
                Assert.All(row.Skip(4).Take(2), duration => Assert.Matches(@"^\d+\.\d{3}$", duration));
                // The last columns give the listener URL, the remote URL the request was sent to,
                // and the handler that answered.
                Assert.Equal(new[] { "http://localhost:8085/logged/path?q=1", "http://127.0.0.1:8086/logged/path?q=1", "HttpResponseForwardHandler" }, row.Skip(6));

                log.Do(() => log.Find<Button>("btnClearLog").PerformClick());
                Assert.Equal(0, log.Get(() => list.Items.Count));
            }
            finally
            {
                log.Do(log.Close);
                service.StopServiceThread(false);
            }
        }

        [Fact]
        public async Task MainWindowStopsAndStartsTheListenerAndAsksWhetherToTrustAServer()
        {
            ProxyService service = Relay.Start();
            IRelayProxy proxy = service;
            RelayingProxy window = OpenMainWindow(service);
            bool? trusted = null;
            // The handler records the latest trust decision, so each assertion on trusted refers
            // to the dialog answered just before it.
            service.RemoteCertificateValidation += (sender, e) => trusted = e.IsTrusted;
            try
            {
                Label state = window.Find<Label>("lblState");
                Assert.Equal("Running", window.Get(() => state.Text));

                window.Do(() => window.Find<Button>("btnStop").PerformClick());
                Assert.False(proxy.IsRunning);
                Assert.Equal("Stopped", window.Get(() => state.Text));
                // The click runs synchronously through Invoke, so IsRunning is already false here,
                // and the Stop button is disabled afterwards.
                Assert.False(window.Get(() => window.Find<Button>("btnStop").Enabled));

                window.Do(() => window.Find<Button>("btnStart").PerformClick());
                Assert.True(proxy.IsRunning);
                Assert.Equal("Running", window.Get(() => state.Text));

                // Continue lets the request through, and the next one does not ask again.
                service.Configuration.Listener.RealAddress = "https://127.0.0.1:8443/";
                // Pointing the relay at the remote's HTTPS port makes the request raise the trust
                // dialog. The request runs on a task because it waits for the dialog's answer.
                Task<HttpWebResponse> request = Task.Run(() => Relay.Get("/trusted?x=1"));
                TrustCertificateDialog dialog = Ui.WaitForForm<TrustCertificateDialog>();
                dialog.Do(() => dialog.Find<Button>("btnOK").PerformClick());
                Assert.Equal("scheme=https\npath=/trusted\nquery=x=1\n", Relay.Body(await request));
                Assert.True(trusted);
                // If the relay showed the dialog again, nobody would answer it and this request
                // could not come back with OK.
                Assert.Equal(HttpStatusCode.OK, Relay.Status(Relay.Get("/again")));

                // Block refuses the server: the client gets the proxy's error.
                service.Configuration.Listener.RealAddress = "https://localhost:8443/";
                request = Task.Run(() => Relay.Get("/blocked"));
                dialog = Ui.WaitForForm<TrustCertificateDialog>(dialog);
                dialog.Do(() => dialog.Find<Button>("btnCancel").PerformClick());
                // A refused server gives the client a 500, and the handler sees IsTrusted as
                // false.
                Assert.Equal(HttpStatusCode.InternalServerError, Relay.Status(await request));
                Assert.False(trusted);
            }
            finally
            {
                // Sets the remote address back to the plain HTTP address that the other tests
                // relay to.
                service.Configuration.Listener.RealAddress = "http://127.0.0.1:8086/";
                window.Do(window.Close);
                service.StopServiceThread(false);
            }
        }

        private static Windows.Configuration OpenConfiguration(RelayingProxy window)
        {
            // BeginInvoke returns at once, because the click may not return while the dialog it
            // opens is shown. The dialog is then found with WaitForForm.
            window.BeginInvoke(new Action(() => window.Find<Button>("btnConfiguration").PerformClick()));
            return Ui.WaitForForm<Windows.Configuration>();
        }

        [Fact]
        public void ConfigurationKeepsInvalidInputOpenWithTheErrorsShown()
        {
            ProxyService service = new ProxyService();
            RelayingProxy window = OpenMainWindow(service);
            try
            {
                Windows.Configuration config = OpenConfiguration(window);
                // erpMain is private, so the ErrorProvider is read by reflection in order to
                // inspect the error text on each box.
                ErrorProvider errors = (ErrorProvider)typeof(Windows.Configuration).GetField("erpMain", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(config);
                config.Do(() =>
                {
                    config.Find<TextBox>("txtRealAddress").Text = "not a url";
                    config.Find<TextBox>("txtConnections").Text = "0";
                    config.Find<Button>("btnOK").PerformClick();
                });

                // Invalid input keeps the dialog open: each invalid box carries an error, and the
                // untouched address box carries none.
                Assert.True(config.Get(() => config.Visible));
                Assert.NotEmpty(config.Get(() => errors.GetError(config.Find<TextBox>("txtRealAddress"))));
                Assert.NotEmpty(config.Get(() => errors.GetError(config.Find<TextBox>("txtConnections"))));
                Assert.Empty(config.Get(() => errors.GetError(config.Find<TextBox>("txtAddress"))));
                config.Do(config.Close);
            }
            finally
            {
                window.Do(window.Close);
            }
        }

        [Fact]
        public void ConfigurationSavesTheListenerForTheNextStartAndTheAutostartValue()
        {
            const string runKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
            ProxyService service = new ProxyService();
            RelayingProxy window = OpenMainWindow(service);
            try
            {
                Windows.Configuration config = OpenConfiguration(window);
                config.Do(() =>
                {
                    // The address is typed as a user types it: a character message for each key.
                    TextBox address = config.Find<TextBox>("txtAddress");
                    address.SelectAll();
                    // Each character goes through the text box's window procedure as typed input
                    // would, rather than being assigned through Text.
                    MethodInfo windowProcedure = typeof(TextBox).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
                    foreach (char key in "http://localhost:8087/")
                        windowProcedure.Invoke(address, new object[] { Message.Create(address.Handle, 0x0102, (IntPtr)key, IntPtr.Zero) });
                    config.Find<TextBox>("txtConnections").Text = "7";
                    config.Find<CheckBox>("chkAutostart").Checked = true;
                });
                // Changing the listener address shows the restart warning while the dialog is
                // still open.
                Assert.True(config.Get(() => config.Find<Label>("lblWarningRestart").Visible));
                config.Do(() => config.Find<Button>("btnOK").PerformClick());
                // OK closes and disposes the dialog on its own thread, so the test polls
                // IsDisposed.
                Ui.WaitFor(() => config.IsDisposed);

                // A fresh load, as at the next start, reads the saved value.
                AppDomain fresh = AppDomain.CreateDomain("next start", null, AppDomain.CurrentDomain.SetupInformation);
                try
                {
                    // The instance lives in the fresh domain, so its getters there read the
                    // configuration as OK saved it.
                    SavedListener saved = (SavedListener)fresh.CreateInstanceAndUnwrap(typeof(SavedListener).Assembly.FullName, typeof(SavedListener).FullName);
                    Assert.Equal(7, saved.MaxConnection);
                    Assert.Equal("http://localhost:8087/", saved.Address);
                }
                finally
                {
                    AppDomain.Unload(fresh);
                }
                // Turning on autostart writes a value under the current user's Run key that holds
                // the executable path.
                using (RegistryKey run = Registry.CurrentUser.OpenSubKey(runKey))
                    Assert.Equal(Application.ExecutablePath, run.GetValue("Midaro.ServiceConnector.RelayProxy"));

                config = OpenConfiguration(window);
                Assert.True(config.Get(() => config.Find<CheckBox>("chkAutostart").Checked));
                config.Do(() =>
                {
                    config.Find<CheckBox>("chkAutostart").Checked = false;
                    config.Find<Button>("btnOK").PerformClick();
                });
                Ui.WaitFor(() => config.IsDisposed);
                // Unchecking autostart and clicking OK removes the value, while the Run key itself
                // stays, since GetValue is called on it.
                using (RegistryKey run = Registry.CurrentUser.OpenSubKey(runKey))
                    Assert.Null(run.GetValue("Midaro.ServiceConnector.RelayProxy"));
            }
            finally
            {
                // The service's listener values are set back so that later tests listen at the
                // expected address.
                service.Configuration.Listener.MaxConnection = 5;
                service.Configuration.Listener.Address = "http://localhost:8085/";
                window.Do(window.Close);
            }
        }
    }
}
