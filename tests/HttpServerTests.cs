/*
 * Checks URL reservations for a wildcard prefix. Creating the same prefix twice succeeds, and one
 * delete removes it. A second delete then raises Win32Exception because no reservation is left.
 */
using System.ComponentModel;
using Midaro.ServiceConnector.Win32;
using Xunit;

namespace Midaro.ServiceConnector.Tests
{
    public class HttpServerTests
    {
        [Fact]
        public void UrlReservationIsCreatedReplacedAndDeleted()
        {
            string[] users = { "S-1-5-32-545" };

            HttpServer.CreateUrlReservation("http://+:8099/reserved/", users);
            // A second reservation of the prefix replaces the first.
            HttpServer.CreateUrlReservation("http://+:8099/reserved/", users);
            HttpServer.DeleteUrlReservation("http://+:8099/reserved/", users);

            Assert.Throws<Win32Exception>(() => HttpServer.DeleteUrlReservation("http://+:8099/reserved/", users));
        }
    }
}
