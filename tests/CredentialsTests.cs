/*
 * Drives the credentials prompt from start to finish against a relay started with Relay.Start.
 * Requests run on worker tasks while the test finds each UserCredentialsForm with Ui.WaitForForm
 * and answers it on the form's own UI thread. Each new prompt is looked up with the previous one
 * excluded, so the steps must follow the order in which prompts appear.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Midaro.ServiceConnector.Common;
using Midaro.ServiceConnector.Configuration;
using Xunit;

namespace Midaro.ServiceConnector.Tests
{
    [Collection("remote")]
    public class CredentialsTests
    {
        /// <summary>
        /// Fills in and submits the form inside Invoke, because its controls belong to the thread
        /// that shows it; clicking OK ends the prompt with the typed values.
        /// </summary>
        private static void Answer(UserCredentialsForm prompt, string user, string password)
        {
            prompt.Do(() =>
            {
                prompt.txtUser.Text = user;
                prompt.txtPassword.Text = password;
                prompt.btnOK.PerformClick();
            });
        }

        [Fact]
        public async Task AsksForCredentialsUntilTheyWorkThenReusesThem()
        {
            ProxyService service = Relay.Start();
            try
            {
                Task<HttpWebResponse> first = Task.Run(() => Relay.Get("/secure/data?a=1"));
                UserCredentialsForm prompt = Ui.WaitForForm<UserCredentialsForm>();
                Assert.Equal("Stand-in Service", prompt.lblTarget.Text);
                Assert.Equal(ProxyUIConfiguration.Current.CredentialsDialogElement.Caption, prompt.Text);
                Assert.Equal(ProxyUIConfiguration.Current.CredentialsDialogElement.Message, prompt.lblMessage.Text);
                Assert.False(prompt.lblIncorrect.Visible);
                // A second request to the path waits for the prompt's outcome.
                Task<HttpWebResponse> second = Task.Run(() => Relay.Get("/secure/data?c=3"));
                // The pause gives the second request time to reach the relay while the prompt is
                // still open, so it is among the requests that wait for the answer.
                Thread.Sleep(1000);
                Answer(prompt, "user", "wrong");

                // A wrong password brings up a new prompt with the incorrect-password label shown
                // and the user name kept.
                prompt = Ui.WaitForForm<UserCredentialsForm>(prompt);
                Assert.True(prompt.lblIncorrect.Visible);
                Assert.Equal("user", prompt.txtUser.Text);
                Answer(prompt, "user", "secret");
                Assert.Equal("scheme=http\npath=/secure/data\nquery=a=1\n", Relay.Body(await first));
                Assert.Equal(HttpStatusCode.OK, Relay.Status(await second));

                // The confirmed credentials serve the next request to the path without a prompt.
                Assert.Equal(HttpStatusCode.OK, Relay.Status(Relay.Get("/secure/data?b=2")));

                // Another path asks again, filled with the saved credentials; Cancel passes the 401.
                Task<HttpWebResponse> other = Task.Run(() => Relay.Get("/secure/other"));
                prompt = Ui.WaitForForm<UserCredentialsForm>(prompt);
                Assert.Equal("secret", prompt.txtPassword.Text);
                // Setting DialogResult closes the prompt without supplying credentials.
                prompt.Do(() => prompt.DialogResult = DialogResult.Cancel);
                Assert.Equal(HttpStatusCode.Unauthorized, Relay.Status(await other));
            }
            finally
            {
                service.StopServiceThread(false);
            }
        }
    }
}
