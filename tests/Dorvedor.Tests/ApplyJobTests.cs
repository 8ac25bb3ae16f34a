/*
 * Drives the phone with Do commands, each of which returns the screen as text, and asserts on what
 * that text shows. The tenant's server-side state is built through a Session and the core view
 * models, and the landlord's moves are posted straight to the server's /landlord/ routes. OnTheMap
 * signs a tenant up on the phone and logs a Session in as the same email. Applied builds on that:
 * it completes the profile, files the applications and sets each one's status, after which the
 * tests read the screens. Each test makes its own tenant from a GUID email.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Common;
using Device;
using Newtonsoft.Json;
using Xunit;
using static Dorvedor.Tests.DeviceFixture;

namespace Dorvedor.Tests
{
    /// <summary>
    /// Jobs A6 to A9: apply for a listing, the applications inbox, the down payment and the chat with
    /// the landlord, on the phone against the server of the device's config url.
    /// </summary>
    [Collection("Device")]
    public class ApplyJobTests
    {
        /// <summary>
        /// The tests expect King's monthly rent to be 1800, which gives a deposit of 900, a fee of
        /// 180 and a total of 2880, and expect Front to show a deposit of 400.
        /// </summary>
        const string King = "6a0b1c2d3e4f5a6b7c8d9e01", Front = "6a0b1c2d3e4f5a6b7c8d9e03";
        /// <summary>
        /// One client is shared by every landlord call of the class.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// A tenant signed up on a new phone and left on the map, with a Session logged in as the same
        /// tenant for the view models.
        /// </summary>
        static async Task<Session> OnTheMap()
        {
            // A GUID in the email keeps each tenant new, since a repeated address is refused at
            // sign-up (see C3).
            var s = new Session(URL.DefaultURL) { Email = $"a6{Guid.NewGuid():N}@test.example" };
            SignUpOnPhone(s.Email);
            // Nine Skip taps carry the phone past the sign-up steps to the map, as the summary
            // above promises.
            Do(Enumerable.Repeat("tap ToolbarSkipTextView", 9).ToArray());
            // A second login, made through the view model, gives the Session its own tokens for
            // the phone's account. It needs the password that the phone sign-up used, so both
            // sides act on one user.
            s.Vm(new LoginViewModel(s) { User = s.Email, Password = "password123" }).OnLoginClick();
            Assert.Equal("OnLoginSuccess", await s.Next("OnLogin"));
            return s;
        }

        /// <summary>
        /// From the map, these two taps open the applications inbox through the user menu.
        /// </summary>
        static readonly string[] Inbox = { "tap UserImageCardView", "tap VisitedCardView" };

        /// <summary>
        /// A tenant on the map with a completed profile who has applied for each listing, from today for two
        /// months, each moved by the landlord to the status given; gives the applications' ids.
        /// </summary>
        static async Task<string[]> Applied(params (string Listing, string Status)[] applications)
        {
            var s = await OnTheMap();
            // The profile must be complete before applying, otherwise SendApply ends in
            // OnIncompleteProfile (C6).
            await CoreJobTests.CompleteProfile(s);
            var vm = s.Vm(new ApplicationsViewModel(s));
            var ids = new List<string>();
            foreach (var (listing, status) in applications)
            {
                // The range from today to two months ahead is what A7 later finds on the disabled
                // date fields.
                await vm.SendApply(new ApplicationsViewModel.SendApplyItem { property_id = listing, cosigner = true,
                    requested_date_from = DateTime.Today.ToString(Constants.DateFormatWSReceive), requested_date_to = DateTime.Today.AddMonths(2).ToString(Constants.DateFormatWSReceive) });
                await vm.ExecuteLoadItemsCommand();
                // Single finds the new application by its listing, so a listing may appear at most
                // once in the arguments.
                ids.Add(vm.Items.Single(i => i.PropertyInfo.ID == listing).ApplicationId);
                // The status must be one the client maps, for example payment_pending or
                // payment_verified.
                await Landlord($"/landlord/applications/{ids.Last()}/status", new { status });
            }
            return ids.ToArray();
        }

        /// <summary>
        /// The landlord's side, which has no client: a /landlord/ call of the server.
        /// </summary>
        static async Task Landlord(string path, object body)
        {
            var reply = await http.PostAsync(URL.DefaultURL + path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
            // This is a plain substring check, so it relies on the reply being serialised with no
            // space after the colon.
            Assert.Contains("\"result\":true", await reply.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Builds the date picker command, for example "date 2025-04-01".
        /// </summary>
        static string Day(DateTime date) => "date " + date.ToString("yyyy-MM-dd");

        [Fact]
        public async Task A6_AppliesFromTheContactTab()
        {
            var s = await OnTheMap();
            // The arrival is the first day of next month; for instance, any day in March gives 1
            // April.
            var arrival = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);
            Do("marker " + King, "item titles 2", "tap contact_apply_cardView");
            Assert.Contains("\"Incorrect date\"", Do("tap arrivalDate", Day(DateTime.Today.AddDays(-1))));
            // Picking the arrival fills the departure with a date one month later.
            Assert.Contains($"#departureDate \"{arrival.AddMonths(1):MMMM dd, yyyy}\"", Do("tap arrivalDate", Day(arrival)));
            // Three months plus four days is refused, because the stay must be a whole number of
            // months.
            Assert.Contains("\"Only full months can be selected\"", Do("tap departureDate", Day(arrival.AddMonths(3).AddDays(4))));
            string summary = Do("tap departureDate", Day(arrival.AddMonths(3)), "tap cosignerCheckBox", "tap apply_cardView");
            Assert.Contains($"#datesTextView \"{arrival:dd/MM/yyyy} - {arrival.AddMonths(3):dd/MM/yyyy}\"", summary);
            Assert.Contains("#cosignerTextView \"Requested\"", summary);
            Assert.Contains("#priceDepositTextView \"$ 900 CAD\"", summary);
            Assert.Contains("#priceFeeTextView \"$ 180 CAD\"", summary);
            string profile = Do("tap contractCardView");
            Assert.StartsWith("ProfileActivity", profile);
            Assert.Contains("\"Before applying you must complete your profile\"", profile);

            await CoreJobTests.CompleteProfile(s);
            Assert.Contains("#acceptedView", Do("back", "tap contractCardView"));
            string map = Do("tap doneCardView");
            Assert.StartsWith("MapActivity", map);
            Assert.DoesNotContain("#PropertyInfoRelativeLayout", map);
            var vm = s.Vm(new ApplicationsViewModel(s));
            await vm.ExecuteLoadItemsCommand();
            var item = vm.Items.Single();
            // The total is still 2880 for a three-month stay, because Store.QuoteFor prices one
            // month's rent plus the deposit and fee, whatever the dates.
            Assert.Equal((King, "requested", arrival, arrival.AddMonths(3), true, 2880.0),
                (item.PropertyInfo.ID, item.Status, item.DateFrom, item.DateTo, item.Contract.Cosigner, item.Contract.Service.Total));
        }

        [Fact]
        public async Task A7_InboxShowsStatusesCancelsAndConfirmsTheStay()
        {
            string[] ids = await Applied((Front, "requested"), (King, "payment_verified"));
            string inbox = Do(Inbox);
            // King (Margaret Chen, payment_verified) is listed under Active with the confirm-stay
            // card. Front (Daniel Okafor, requested) is listed under Pending as Applied.
            Assert.Matches("(?s)\"Active Applications\".*Margaret Chen.*\"Active\".*#confirmtStayCardView.*\"Pending Applications\".*Daniel Okafor.*\"Applied\"", inbox);
            Assert.Contains("#ToolbarSecondaryCardView", inbox);

            // Row 1 is the pending Front application, which sits below the active one.
            string applied = Do("item recyclerView 1");
            Assert.Contains($"#arrivalDate \"{DateTime.Today:MMMM dd, yyyy}\" (disabled)", applied);
            Assert.Contains($"#departureDate \"{DateTime.Today.AddMonths(2):MMMM dd, yyyy}\" (disabled)", applied);
            Assert.Contains("#cancel_cardView", applied);
            // A requested application has no pay button yet; payment starts at payment_pending
            // (A8).
            Assert.DoesNotContain("#pay_cardView", applied);
            Assert.Contains("#priceDepositTextView \"$ 400 CAD\"", Do("tap preview_cardView"));
            Assert.Contains("\"Are you sure you want to cancel your application?\"", Do("back", "tap cancel_cardView"));
            Assert.Contains("#CancellationLayout", Do("tap AcceptTextView"));
            Assert.Matches("(?s)Daniel Okafor.*\"Canceled\"", Do("tap DoneCardView"));

            // Moving King back to payment_pending makes the stay confirmation fail. The error must
            // show, and the progress bar must be gone afterwards.
            await Landlord($"/landlord/applications/{ids[1]}/status", new { status = "payment_pending" });
            string refused = Do("tap confirmtStayCardView", "tap AcceptTextView");
            Assert.Contains("\"Error ocurred\"", refused);
            Assert.DoesNotContain("ProgressBar", refused);
            await Landlord($"/landlord/applications/{ids[1]}/status", new { status = "payment_verified" });
            string confirmed = Do("tap confirmtStayCardView", "tap AcceptTextView");
            Assert.Contains("\"Stay confirmed correctly\"", confirmed);
            Assert.DoesNotContain("#confirmtStayCardView", confirmed);
            // Once the stay is confirmed, cancelling warns of a fee and ends on the penalty screen
            // instead of the plain cancellation screen.
            Assert.Contains("$50 CAD cancellation fee", Do("item recyclerView 0", "tap cancel_cardView"));
            Assert.Contains("#PenaltyLayout", Do("tap AcceptTextView"));
            inbox = Do("tap DoneCardView");
            Assert.Matches("(?s)Margaret Chen.*\"Canceled\"", inbox);
            // With King cancelled, no active application is left, so the Active section and the
            // secondary toolbar card both disappear.
            Assert.DoesNotContain("Active Applications", inbox);
            Assert.DoesNotContain("#ToolbarSecondaryCardView", inbox);
        }

        [Fact]
        public async Task A8_PaysTheDownPayment()
        {
            await Applied((King, "payment_pending"));
            Do(Inbox);
            string pay = Do("item recyclerView 0", "tap pay_cardView");
            Assert.Contains("#MonthlyAmountTextView \"$ 1,800 CAD\"", pay);
            Assert.Contains("#TotalAmountTextView \"$ 2,880 CAD\"", pay);
            // A card number of eight digits is refused, and the expiry typed as 0829 is shown
            // reformatted as 08/29.
            string refused = Do("type CardholderNameEditText Ana Ruiz", "type CardNumberEditText 42424242", "type CCVEditText 123", "type ExpDateEditText 0829", "tap ApplyCardView");
            Assert.Contains("#ExpDateEditText \"08/29\"", refused);
            Assert.Contains("\"Incorrect card number\"", refused);
            Assert.Contains("\"Incorrect CCV\"", Do("type CardNumberEditText 4242424242424242", "type CCVEditText 12", "tap ApplyCardView"));
            Assert.Contains("\"Incorrect expiration date\"", Do("type CCVEditText 123", "type ExpDateEditText 082", "tap ApplyCardView"));
            Assert.Contains("\"Your card was declined.\"", Do("type ExpDateEditText 0829", "tap ApplyCardView"));
            // The flag is static, so the finally block turns it back off for the tests that
            // follow.
            AndroidStandIn.Bindings.StripeAccepts = true;
            try
            {
                Assert.Contains("#pendingView", Do("tap ApplyCardView"));
            }
            finally
            {
                AndroidStandIn.Bindings.StripeAccepts = false;
            }
            string inbox = Do("tap doneCardView");
            Assert.Contains("#statusTextView \"Checking payment\"", inbox);
            Assert.Contains("snackbar: \"Your payment is being checked\"", inbox);
        }

        [Fact]
        public async Task A9_ChatsWithTheLandlord()
        {
            string id = (await Applied((King, "payment_pending")))[0];
            // The landlord writes first, before the tenant has opened the chat.
            await Landlord("/landlord/chat/message", new { application_id = id, text = "Yes, come and see it." });
            Assert.Contains("image=icn_inbox_wchat_new", Do(Inbox));
            string chat = Do("tap ToolbarSecondaryCardView", "type MessageTextView Can I see it on Monday?", "tap SendImageView");
            Assert.Contains("#NameTextView \"Margaret Chen\"", chat);
            // The landlord's message comes first with the landlord's picture, then the tenant's
            // own message. The question mark is escaped because this is a regex.
            const string messages = "(?s)#ReceivedLinearLayout.*landlord_1.png.*\"Yes, come and see it.\".*#SendedLinearLayout.*image=userround.*\"Can I see it on Monday\\?\"";
            Assert.Matches(messages, chat);
            // Reopening the chat shows the same two messages, so they are loaded again rather than
            // kept only on screen.
            Assert.Matches(messages, Do("back", "tap ToolbarSecondaryCardView"));
        }
    }
}
