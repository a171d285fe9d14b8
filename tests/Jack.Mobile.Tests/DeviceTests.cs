using System;
using System.IO;
using AndroidHost;
using Xunit;

namespace Jack.Mobile.Tests
{
    /// <summary>
    /// The app on the stand-in device against the server replacement, driven by the device's
    /// typed commands and read off its screen.
    /// </summary>
    [Collection("server")]
    public class DeviceTests : IDisposable
    {
        readonly Device device = new Device(Path.Combine(Path.GetTempPath(), "jack-device-" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            device.Dispose();
        }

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
