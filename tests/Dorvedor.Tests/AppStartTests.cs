using System;
using AndroidStandIn;
using Device;
using Xunit;
using static Dorvedor.Tests.DeviceFixture;

namespace Dorvedor.Tests
{
    /// <summary>
    /// Job A1: the launcher screen logs in as a user or a guest, or signs up, then goes on to the
    /// sign-up steps or the map; a stored token skips it and a guest's Signup action comes back to it.
    /// </summary>
    [Collection("Device")]
    public class AppStartTests
    {
        [Fact]
        public void LogsInSignsUpAndComesBack()
        {
            string email = $"a1{Guid.NewGuid():N}@test.example";
            string dataDir = NewDataDir();
            Assert.StartsWith("LoginActivity", Phone.Start(dataDir));
            Assert.Contains("Password must contain", Do("type SignupEmailEditText " + email, "type SignupNameEditText Ana",
                "type SignupSurnameEditText Ruiz", "type SignupPasswordEditText short", "tap SignupCardView"));
            Assert.StartsWith("SignUpInfoActivity", Do("type SignupPasswordEditText password123", "tap SignupCardView"));
            Assert.Contains("#LoginFormLayout", Do("tap ToolbarBackCardView"));

            Do("type LoginUserEditText " + email);
            Host.Tap("LoginCardView");
            Assert.Equal("Incorrect user and/or password", Host.Snackbar?.Text);
            Assert.Contains("\"Incorrect user and/or password\"", Do("type LoginPasswordEditText wrongpass1", "tap LoginCardView"));
            Assert.Contains("#dobTextView", Do("type LoginPasswordEditText password123", "tap LoginCardView"));

            string screen = Phone.Start(dataDir);
            Assert.Contains("#dobTextView", screen);
            Assert.DoesNotContain("#LoginFormLayout", screen);
        }

        [Fact]
        public void GuestsSignupActionLeadsBackToTheLoginForm()
        {
            Phone.Start(NewDataDir());
            Do("tap GuestCardView", "tap UserImageCardView", "tap FavoriteTextView");
            Assert.Contains("#LoginFormLayout", Do("snack"));
        }
    }
}
