using System;
using System.IO;
using AndroidHost;
using Xunit;

namespace Jack.Mobile.Tests
{
    /// <summary>
    /// A fresh stand-in device for each test, against the server replacement started in-process.
    /// </summary>
    [Collection("server")]
    public abstract class DeviceTest : IDisposable
    {
        protected readonly Device device = new Device(Path.Combine(Path.GetTempPath(), "jack-device-" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            device.Dispose();
        }

        /// <summary>
        /// Starts the app and signs in through the results gate of the home screen; returns the
        /// screen the sign-in leads to.
        /// </summary>
        protected string SignIn(string user, string password = "jack123")
        {
            device.Start();
            device.Run("click resultsFrameSec");
            device.Run("type txtUsuario " + user);
            device.Run("type txtContrasena " + password);
            return device.Run("click btnLogin");
        }
    }

    /// <summary>
    /// The app on the stand-in device, driven by the device's typed commands and read off its
    /// screen.
    /// </summary>
    public class DeviceTests : DeviceTest
    {
        [Fact]
        public void The_splash_loads_the_customization_and_opens_the_alternate_home()
        {
            var screen = device.Start();

            Assert.Contains("== MainActivityAlternate", screen);
            Assert.Contains("title00 (TextView) \"Nuestros programas\"", screen);
            Assert.Contains("title01 (TextView) \"Sedes\"", screen);
            Assert.Contains("title04 (TextView) \"Escríbenos\"", screen);
        }

        [Fact]
        public void Without_network_or_cache_the_splash_offers_a_retry_that_loads_home()
        {
            device.Run("network off");

            var screen = device.Start();
            Assert.Contains("messageText (TextView) \"No se pudo conectar a Internet\"", screen);
            Assert.Contains("btn_reintentar", screen);

            device.Run("network on");
            Assert.Contains("== MainActivityAlternate", device.Run("click btn_reintentar"));
        }
    }
}
