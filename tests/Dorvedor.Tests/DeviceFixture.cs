using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Xunit;

// The phone waits for the app by watching the thread pool, so no other test may run beside it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dorvedor.Tests
{
    /// <summary>
    /// The app's tests run one at a time on the phone of stubs/Device, against the replacement server at
    /// the url of the core's config.json; one already running there (dotnet run) is used as it is.
    /// </summary>
    public class DeviceFixture : IDisposable
    {
        readonly WebApplication app;

        public DeviceFixture()
        {
            try
            {
                app = Server.RentalServer.Start(URL.DefaultURL);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// The data folder of a phone with nothing stored.
        /// </summary>
        public static string NewDataDir()
        {
            return Path.Combine(Path.GetTempPath(), "dorvedor-test-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// A fresh phone on which a new tenant with this email has signed up; gives the first sign-up step.
        /// </summary>
        public static string SignUpOnPhone(string email)
        {
            Device.Phone.Start(NewDataDir());
            string step = Do("type SignupEmailEditText " + email, "type SignupNameEditText Ana", "type SignupSurnameEditText Ruiz",
                "type SignupPasswordEditText password123", "tap SignupCardView");
            Assert.Contains("#dobTextView", step);
            return step;
        }

        /// <summary>
        /// Carries out the device commands in turn and gives the last screen; the app must not crash.
        /// </summary>
        public static string Do(params string[] commands)
        {
            string screen = null;
            foreach (string command in commands)
            {
                screen = Device.Phone.Execute(command);
                Assert.DoesNotContain("CRASH", screen);
            }
            return screen;
        }

        public void Dispose()
        {
            app?.StopAsync().GetAwaiter().GetResult();
        }
    }

    [CollectionDefinition("Device")]
    public class DeviceCollection : ICollectionFixture<DeviceFixture> { }
}
