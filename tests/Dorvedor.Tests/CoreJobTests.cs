/*
 * Drives the client's view models through a Session against the server at ServerFixture.Url. It
 * reads each outcome from the events the Session records (Events, and Next, which awaits one) and
 * from the view models' properties. The landlord's actions have no client, so they are posted
 * straight to /landlord/ routes. Every test signs up a user of its own with a GUID email, so the
 * tests do not share accounts on the shared server. ApplyJobTests reuses CompleteProfile to set up
 * its tenants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dorvedor.Tests
{
    /// <summary>
    /// The core's jobs C1 to C8 (shared/JOBS.md) through its view models against the replacement
    /// server, each test with a user of its own.
    /// </summary>
    [Collection("Server")]
    public class CoreJobTests
    {
        const string Url = ServerFixture.Url, Password = "password123";
        /// <summary>
        /// King and Carlaw are listing ids. C4 expects King at 1800 with Margaret as landlord, and
        /// C5 expects Carlaw at 2400 with Sofia.
        /// </summary>
        const string King = "6a0b1c2d3e4f5a6b7c8d9e01", Carlaw = "6a0b1c2d3e4f5a6b7c8d9e05";
        static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// The url parameter lets the token test sign up against its own short-lived server.
        /// </summary>
        static async Task<Session> SignUp(string url = Url)
        {
            var s = new Session(url) { Email = $"tenant{Guid.NewGuid():N}@test.example" };
            s.Vm(new SignupViewModel(s)).OnClick(s.Email, "Ana", "Ruiz", Password);
            // Sign-up reports through the OnLogin events, and success means the Session now holds
            // a logged-in user.
            Assert.Equal("OnLoginSuccess", await s.Next("OnLogin"));
            return s;
        }

        /// <summary>
        /// Steps 1 to 9 of the profile, as the sign-up screens send them.
        /// </summary>
        internal static async Task CompleteProfile(Session s)
        {
            var vm = s.Vm(new ProfileViewModel(s));
            // The same small base64 payload is used for every upload; only the extension changes
            // between steps.
            string file = Convert.ToBase64String(Encoding.UTF8.GetBytes("scan"));
            // A birthdate in 2001 lies inside the 16 to 76 age range that C8 checks, and C8 reads
            // this date back.
            Assert.True(await vm.ValidateAndSendStep1("University of Toronto", "Bachelor's", "Mexican", 1500, new DateTime(2001, 4, 23)));
            Assert.True(await vm.ValidateAndSendStep2("Quiet student, no pets."));
            Assert.True(await vm.ValidateAndSendStep3(DateTime.Today.AddMonths(1), DateTime.Today.AddMonths(9)));
            Assert.True(await vm.ValidateAndSendStep4("+52", "5512345678"));
            Assert.True(await vm.ValidateAndSendStep5(file, ".jpg"));
            Assert.True(await vm.ValidateAndSendStep6(file, ".pdf"));
            Assert.True(await vm.ValidateAndSendStep7(file, ".png"));
            // Two proof files are sent; Store.ProfileComplete needs a non-empty proof list, and C8
            // expects a count of 2.
            var pics = new List<ProfileStep8Pics> { new ProfileStep8Pics { pic = file, type = "jpg" }, new ProfileStep8Pics { pic = file, type = "jpg" } };
            Assert.True(await vm.ValidateAndSendStep8(new ProfileStep8 { pics = pics }));
            // Exactly two references are sent, the count Store.ProfileComplete requires before an
            // application is allowed.
            Assert.True(await vm.ValidateAndSendStep9(new ReferencesInfo { FullName = "Luis Ortega", Phone = "4165550101", PhoneCode = "+1", Relationship = "Employer" },
                new ReferencesInfo { FullName = "Rosa Ruiz", Phone = "5512340000", PhoneCode = "+52", Relationship = "Family" }));
        }

        /// <summary>
        /// Asks for a stay from one to five months ahead with a cosigner. The dates use the wire
        /// format that Store.ParseDate reads, yyyy/MM/dd.
        /// </summary>
        static ApplicationsViewModel.SendApplyItem Stay(string propertyId) => new ApplicationsViewModel.SendApplyItem
        {
            property_id = propertyId,
            requested_date_from = DateTime.Today.AddMonths(1).ToString(Constants.DateFormatWSReceive),
            requested_date_to = DateTime.Today.AddMonths(5).ToString(Constants.DateFormatWSReceive),
            cosigner = true
        };

        static async Task<ApplicationItem> Load(ApplicationsViewModel vm)
        {
            await vm.ExecuteLoadItemsCommand();
            // Single means the caller must have exactly one application.
            return vm.Items.Single();
        }

        /// <summary>
        /// The landlord's side, which has no client: a /landlord/ call of the server.
        /// </summary>
        static async Task Landlord(string path, object body)
        {
            var reply = await http.PostAsync(Url + path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
            // Parsing the JSON checks that result is true, whatever the spacing of the reply.
            Assert.True(JObject.Parse(await reply.Content.ReadAsStringAsync()).Value<bool>("result"));
        }

        [Fact]
        public async Task C1_LogInWithUserAndPassword()
        {
            var user = await SignUp();
            var s = new Session(Url);
            var vm = s.Vm(new LoginViewModel(s) { User = user.Email });
            // With no password set, the failure is already in Events when OnLoginClick returns, so
            // nothing is awaited here.
            vm.OnLoginClick();
            Assert.Equal(new[] { "OnLoginFail: Incorrect user and/or password" }, s.Events);
            s.Events.Clear();
            vm.Password = "wrong-password";
            vm.OnLoginClick();
            Assert.Equal("OnLoginFail: Incorrect user and/or password", await s.Next("OnLogin"));
            // The email in upper case still logs in, so the email is matched without regard to
            // case.
            vm.User = user.Email.ToUpperInvariant();
            vm.Password = Password;
            vm.OnLoginClick();
            Assert.Equal("OnLoginSuccess", await s.Next("OnLogin"));
            Assert.Equal((user.User.id, "Ana", "Ruiz", user.Email, "user"), (s.User.id, s.User.name, s.User.surname, s.User.email, s.User.rol));
        }

        [Fact]
        public async Task C2_LogInAsGuest()
        {
            var s = new Session(Url);
            s.Vm(new LoginViewModel(s)).OnLoginClick(true);
            Assert.Equal("OnLoginSuccess", await s.Next("OnLogin"));
            Assert.Equal(("guest", "Guest"), (s.User.rol, s.User.name));
            var favorites = s.Vm(new FavoriteViewModel(s));
            await favorites.ExecuteLoadItemsCommand();
            Assert.Empty(favorites.Items);
            Assert.Empty(s.Events);
        }

        [Fact]
        public async Task C3_RegisterATenantWithItsFieldChecks()
        {
            var s = new Session(Url) { Email = $"tenant{Guid.NewGuid():N}@test.example" };
            var vm = s.Vm(new SignupViewModel(s));
            // Each call leaves out or spoils one field, and the assert below expects one failure
            // per call, in call order.
            vm.OnClick(s.Email, "", "Ruiz", Password);
            vm.OnClick(s.Email, "Ana", "", Password);
            vm.OnClick("", "Ana", "Ruiz", Password);
            // "12345678" has eight characters and fails the nine-character minimum; "password123"
            // has eleven and passes.
            vm.OnClick(s.Email, "Ana", "Ruiz", "12345678");
            Assert.Equal(new[] { "OnLoginFail: Name field is required", "OnLoginFail: Surname field is required", "OnLoginFail: Incorrect email",
                "OnLoginFail: Password must contain 9 characters at least" }, s.Events);
            s.Events.Clear();
            vm.OnClick(s.Email, "Ana", "Ruiz", Password);
            Assert.Equal("OnLoginSuccess", await s.Next("OnLogin"));
            Assert.Equal((s.Email, "Ana", "tenant", "user"), (s.User.email, s.User.name, s.User.type, s.User.rol));
            // The same email in upper case counts as a duplicate.
            vm.OnClick(s.Email.ToUpperInvariant(), "Ana", "Ruiz", Password);
            Assert.Equal("OnLoginFail: Email already registered", await s.Next("OnLogin"));

            // A base URL under /files gets no reply the client can use, which produces its generic
            // sign-up error.
            var noReply = new Session(Url + "/files");
            noReply.Vm(new SignupViewModel(noReply)).OnClick(s.Email, "Ana", "Ruiz", Password);
            Assert.Equal("OnLoginFail: check entered data", await noReply.Next("OnLogin"));
        }

        [Fact]
        public async Task C4_LoadFilterAndFindListings()
        {
            var s = await SignUp();
            var vm = s.Vm(new PropertiesViewModel(s));
            await vm.ExecuteLoadItemsCommand();
            Assert.Equal(5, vm.Items.Count);
            Assert.All(vm.Items, p =>
            {
                Assert.EndsWith(", Toronto", p.Address);
                Assert.Equal("mainroom", p.Photos[0].Type);
                Assert.All(p.Photos, photo => Assert.StartsWith(Url + "/files/", photo.Url));
                Assert.NotNull(p.LandlordBirthdate);
            });
            var king = vm.GetItemById(King);
            Assert.Equal(("apartment", 1800.0, 2, 1, 250.0, true, "Margaret", 43.6487), (king.Type, king.Budget, king.Bedrooms, king.ParkingSpots,
                king.Maintenance, king.Elevator, king.LandlordName, king.Location.Latitude));
            Assert.Equal(new[] { "mainroom", "livingroom", "kitchen", "bathroom", "exterior", "floorplan", "room_1", "room_2", "garden" }, king.Photos.Select(p => p.Type));

            // Builds six filter groups: groups 0 to 4 have four flags each and group 5 has eight.
            // With group 0 flag 0 and group 1 flag 2 set, only Carlaw remains.
            var filters = Enumerable.Range(0, 6).ToDictionary(i => i, i => Enumerable.Repeat(false, i == 5 ? 8 : 4).ToList());
            filters[0][0] = true;
            filters[1][2] = true;
            vm.FilterProperties(filters);
            Assert.Equal(Carlaw, vm.Items.Single().ID);
            // After filtering, GetItemById looks only among the filtered items.
            Assert.Null(vm.GetItemById(King));
            // The loading and the filtering each raise one OnSuccess.
            Assert.Equal(new[] { "OnSuccess", "OnSuccess" }, s.Events);

            var noReply = new Session(Url + "/files");
            await noReply.Vm(new PropertiesViewModel(noReply)).ExecuteLoadItemsCommand();
            Assert.Equal(new[] { "OnFail: Can't load properties" }, noReply.Events);
        }

        [Fact]
        public async Task C5_AddListAndRemoveFavourites()
        {
            var s = await SignUp();
            var vm = s.Vm(new FavoriteViewModel(s));
            await vm.AddFavorite(new PropertyItem { ID = Carlaw });
            // Next takes the event it returns out of Events, so only the two removal results are
            // left for the check at the end.
            Assert.Equal("OnAddSuccess", await s.Next("On"));
            await vm.ExecuteLoadItemsCommand();
            var favorite = vm.Items.Single();
            Assert.Equal((s.Favorite.FavoriteId, Carlaw, 2400.0, "Sofia"), (favorite.FavoriteId, favorite.PropertyInfo.ID, favorite.PropertyInfo.Budget, favorite.PropertyInfo.LandlordName));
            Assert.Equal(new DateTime(1965, 11, 27), favorite.PropertyInfo.LandlordBirthdate);
            await vm.RemoveFavorite(favorite);
            // Removing the same favourite a second time must fail (OnRemoveFail).
            await vm.RemoveFavorite(favorite);
            await vm.ExecuteLoadItemsCommand();
            Assert.Empty(vm.Items);
            Assert.Equal(new[] { "OnRemoveSuccess", "OnRemoveFail" }, s.Events);
        }

        [Fact]
        public async Task C6_ApplyPayConfirmAndCancel()
        {
            var s = await SignUp();
            // SendApply is refused until CompleteProfile has run.
            var vm = s.Vm(new ApplicationsViewModel(s, s));
            var stay = Stay(King);
            await vm.SendApply(stay);
            Assert.Equal("OnIncompleteProfile: Before applying you must complete your profile", await s.Next("On"));
            await CompleteProfile(s);
            await vm.GetPrice(stay);
            Assert.Equal("OnPriceSuccess", await s.Next("On"));
            // QuoteFor gives 1800 / 2 = 900 for the deposit and 1800 / 10 = 180 for the fee, so
            // the total is 1800 + 900 + 180 = 2880.
            Assert.Equal((1800.0, 900.0, 180.0, 2880.0), (s.Price.Monthly, s.Price.Deposit, s.Price.ServiceFee, s.Price.Total));
            await vm.SendApply(stay);
            Assert.Equal("OnApplySuccess: False", await s.Next("On"));
            var item = await Load(vm);
            Assert.Equal(("requested", "Applied", DateTime.Today.AddMonths(1), true, 2880.0), (item.Status, item.StatusFormatted, item.DateFrom, item.Contract.Cosigner, item.Contract.Service.Total));

            await Landlord($"/landlord/applications/{item.ApplicationId}/status", new { status = "payment_pending" });
            // An amount of 288 does not match the 2880 total, so the payment is refused. The exact
            // total is then accepted, which moves the application to checking_payment and opens
            // its chat.
            Assert.False(await vm.SendStripeToken("tok_visa", item.ApplicationId, "288"));
            Assert.Equal("OnFail: We could not process your payment", await s.Next("On"));
            Assert.True(await vm.SendStripeToken("tok_visa", item.ApplicationId, "2880"));
            Assert.Equal("Checking payment", (await Load(vm)).StatusFormatted);
            Assert.Equal(item.ApplicationId, vm.ActiveChats.Single().ApplicationId);

            await Landlord($"/landlord/applications/{item.ApplicationId}/status", new { status = "payment_verified" });
            // Confirming the stay works only after the landlord has verified the payment.
            Assert.True(await vm.SendStay(item.ApplicationId));
            item = await Load(vm);
            Assert.Equal(("Active", true), (item.StatusFormatted, item.Stay));
            await vm.CancelApplication(item.ApplicationId);
            // A second cancel of the same application gives OnCancelError.
            await vm.CancelApplication(item.ApplicationId);
            // Because the stay was confirmed, the cancellation is recorded as
            // rent_cancelled_by_tenant rather than cancelled_by_user.
            Assert.Equal("rent_cancelled_by_tenant", (await Load(vm)).Status);
            await vm.SendApply(stay);
            Assert.Equal(new[] { "OnCancelSuccess", "OnCancelError: Error canceling application", "OnApplySuccess: True" }, s.Events);
        }

        [Fact]
        public async Task C7_ChatAboutAnApplication()
        {
            var s = await SignUp();
            await CompleteProfile(s);
            var applications = s.Vm(new ApplicationsViewModel(s));
            await applications.SendApply(Stay(Carlaw));
            Assert.Equal("OnApplySuccess: False", await s.Next("On"));
            string id = (await Load(applications)).ApplicationId;
            var vm = s.Vm(new ChatViewModel(s));
            await vm.SendMessage("Is the house still free in spring?", id);
            // A listing id given in place of an application id makes sending fail.
            await vm.SendMessage("Hello?", King);
            Assert.Equal("OnFail: Message could not be send", await s.Next("On"));
            await Landlord("/landlord/chat/message", new { application_id = id, text = "Yes, come and see it." });
            await applications.ExecuteLoadItemsCommand();
            Assert.True(applications.ActiveChats.Single().NewMessage);

            await vm.ExecuteLoadItemsCommand(id, s.User);
            // The tenant's own messages carry no picture. The landlord's carry the picture of
            // Carlaw's landlord, served under /files.
            Assert.Equal(new[] { ("Is the house still free in spring?", ChatViewModel.MessageTypes.Sended, ""),
                ("Yes, come and see it.", ChatViewModel.MessageTypes.Received, Url + "/files/landlord_3.png") },
                vm.Items.Select(m => (m.Message, m.Type, m.ImageURL)));
            await applications.ExecuteLoadItemsCommand();
            Assert.False(applications.ActiveChats.Single().NewMessage);
            Assert.Empty(s.Events);
        }

        [Fact]
        public async Task C8_SaveTheProfileStepsAndLoadThem()
        {
            var s = await SignUp();
            var vm = s.Vm(new ProfileViewModel(s));
            // Ages of 10 and 76 are both refused, and exactly 16 is accepted: 16 is inside the
            // range and 76 is outside it.
            foreach (int years in new[] { 10, 76 })
            {
                Assert.False(await vm.ValidateAndSendStep1("University of Toronto", "Bachelor's", "Mexican", 1500, DateTime.Today.AddYears(-years)));
                Assert.Equal("OnFail: The age must be over 16 and under 76", await s.Next("On"));
            }
            Assert.True(await vm.ValidateAndSendStep1("University of Toronto", "Bachelor's", "Mexican", 1500, DateTime.Today.AddYears(-16)));
            // CompleteProfile overwrites step 1, so the birthdate read back is the 2001 one.
            await CompleteProfile(s);
            Assert.True(await vm.ValidateAndSendChangePassword("new-password-1", "new-password-1"));
            await vm.ExecuteLoadItemsCommand();
            var p = vm.ProfileInfo;
            Assert.Equal((new DateTime(2001, 4, 23), "Bachelor's", 1500.0, DateTime.Today.AddMonths(9), s.PhotoUrl, 2),
                (p.Birthdate, p.Program, p.Budget, p.DesiredDateTo, p.Pic, p.ProofOfIncome.Count));
            Assert.StartsWith(Url + "/files/", s.PhotoUrl);
            Assert.Equal(new[] { "Employer", "Family" }, p.References.Select(r => r.Relationship));
            var items = vm.Items.ToDictionary(i => i.ProfileField, i => i.Description);
            // The phone shows as the country code followed by the number, and the references as
            // their names joined by " - ".
            Assert.Equal(("+525512345678", "Luis Ortega - Rosa Ruiz", "Quiet student, no pets."), (items[ProfileField.MobilePhone], items[ProfileField.References], items[ProfileField.Bio]));
            Assert.Empty(s.Events);

            var login = s.Vm(new LoginViewModel(s) { User = s.Email, Password = "new-password-1" });
            login.OnLoginClick();
            Assert.Equal("OnLoginSuccess", await s.Next("OnLogin"));
            // A new login puts the profile picture's file URL into the token, so it matches the
            // profile's picture.
            Assert.Equal(s.PhotoUrl, s.User.pic);
        }

        [Fact]
        public async Task ExpiredTokenIsRefreshedOnceAndNoTokenIsRefused()
        {
            const string url = "http://127.0.0.1:5082";
            // A separate server on its own port gives tokens a two-second lifetime, and await
            // using stops it at the end of the test.
            await using var server = Server.RentalServer.Start(url, TimeSpan.FromSeconds(2));
            var s = await SignUp(url);
            var expired = s.TokenData;
            // Waiting three seconds outlasts that lifetime, so the next call has to refresh the
            // token.
            await Task.Delay(3000);
            var vm = s.Vm(new ProfileViewModel(s));
            await vm.ExecuteLoadItemsCommand();
            Assert.Equal(s.Email, vm.ProfileInfo.Email);
            // A successful refresh replaces both the access token and the refresh token.
            Assert.NotEqual((expired.access_token, expired.refresh_token), (s.TokenData.access_token, s.TokenData.refresh_token));

            // A Session that never logged in has no token to refresh, so loading the profile
            // fails.
            var anonymous = new Session(url);
            await anonymous.Vm(new ProfileViewModel(anonymous)).ExecuteLoadItemsCommand();
            Assert.Equal("OnFail: Cannot load profile, retry in a few minutes", await anonymous.Next("On"));
        }
    }
}
