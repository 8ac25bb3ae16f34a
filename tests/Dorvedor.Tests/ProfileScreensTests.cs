/*
 * Runs the nine sign-up steps, the profile screen and the country picker on the phone, then checks
 * what the server stored by calling its HTTP API directly. Each test signs up its own new email
 * through DeviceFixture. Call sends optional JSON with an optional bearer token and parses the
 * JSON reply. Token logs in through /login, and ServerProfile chains the two to read GET /profile.
 * PictureFile writes a picture to the temp folder for the "picture" command to supply; uploaded
 * copies are downloaded again and compared byte for byte.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Dorvedor.Tests.DeviceFixture;

namespace Dorvedor.Tests
{
    /// <summary>
    /// Jobs A2 (the nine sign-up steps), A10 (the profile screen and its edits) and A11 (the country
    /// picker) on the phone, each with a user of its own; what the steps saved is read back from GET /profile.
    /// </summary>
    [Collection("Device")]
    public class ProfileScreensTests
    {
        /// <summary>
        /// Must match the password DeviceFixture.SignUpOnPhone types, since Token logs in with it
        /// by default.
        /// </summary>
        const string Password = "password123";
        /// <summary>
        /// One client, shared by every API call and file download.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// A fresh phone whose new user has signed up and stands on the first sign-up step; gives the email.
        /// </summary>
        static string SignUpOnPhone()
        {
            // A fresh guid keeps each user new on a server that may outlive a single run.
            string email = $"p{Guid.NewGuid():N}@test.example";
            DeviceFixture.SignUpOnPhone(email);
            return email;
        }

        /// <summary>
        /// A small PNG for the camera and the gallery to give, as a file in the temp folder.
        /// </summary>
        static string PictureFile()
        {
            // A unique name, so files from different tests never overwrite each other.
            string path = Path.Combine(Path.GetTempPath(), $"picture{Guid.NewGuid():N}.png");
            File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGP4z8AARAwQCgAf7gP9i18U1AAAAABJRU5ErkJggg=="));
            return path;
        }

        /// <summary>
        /// With a null token no Authorization header is sent, and with a null body the request has
        /// no content. The status code is not checked: the reply must be a JSON object, or
        /// JObject.Parse throws.
        /// </summary>
        static async Task<JObject> Call(HttpMethod method, string path, string token, object body = null)
        {
            var request = new HttpRequestMessage(method, URL.DefaultURL + path);
            if (token != null)
                request.Headers.Add("Authorization", "Bearer " + token);
            if (body != null)
                request.Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            return JObject.Parse(await (await http.SendAsync(request)).Content.ReadAsStringAsync());
        }

        static async Task<string> Token(string email, string password = Password)
        {
            // A refused login has no object under "value", so this gives null instead of throwing;
            // the old-password check later relies on that.
            return (await Call(HttpMethod.Post, "/login", null, new { username = email, password }))["value"] is JObject value ? (string)value["access_token"] : null;
        }

        static async Task<JToken> ServerProfile(string email)
        {
            // Expects both "value" and "profile" in the reply; indexing a missing one throws.
            return (await Call(HttpMethod.Get, "/profile", await Token(email)))["value"]["profile"];
        }

        [Fact]
        public async Task NineStepsSaveTheirDataAndFinishIntoTheMap()
        {
            string email = SignUpOnPhone(), picture = PictureFile();
            // March 15 of next year is always in the future, whatever day the test runs.
            var arrival = new DateTime(DateTime.Today.Year + 1, 3, 15);
            string Date(DateTime d) => "date " + d.ToString("yyyy-MM-dd");

            // Next with nothing entered is refused on the age rule.
            Assert.Contains("The age must be over 16 and under 76", Do("tap NextCardView"));
            // The budget "15O0" has a letter O, so the step is refused. Program item 2 is later
            // stored as "bachelors".
            Assert.Contains("\"Check entered data\"", Do("tap dobTextView", "date 1995-04-23", "tap programTextView", "item ProgramListView 2",
                "type universityTextView UBC", "type nationalityTextView Mexican", "type budgetTextView 15O0", "tap NextCardView"));
            Assert.Contains("#bioTextView", Do("type budgetTextView 1500", "tap NextCardView"));
            // Going back to the first step keeps what was typed there.
            Assert.Contains("#universityTextView \"UBC\"", Do("tap ToolbarBackCardView"));
            // The first Next leaves step one again; the second is refused because the bio is still
            // empty.
            Assert.Contains("\"Check entered data\"", Do("tap NextCardView", "tap NextCardView"));
            Assert.Contains("#ArrivalTextView", Do("type bioTextView Quiet student", "tap NextCardView"));
            // Two months and five days is not a whole number of months, so the picker rejects it;
            // exactly two months is accepted next.
            Assert.Contains("Only full months can be selected", Do("tap ArrivalTextView", Date(arrival), "tap DepartureTextView", Date(arrival.AddMonths(2).AddDays(5))));
            Assert.Contains("#phoneCodeTextView", Do("tap DepartureTextView", Date(arrival.AddMonths(2)), "tap NextCardView"));
            // Choosing Canada sets the phone code stored as "1".
            Do("tap btnCountryCode", "type SearchEditText canada", "item RecyclerView 0", "type phoneTextView 6045551234", "tap NextCardView");
            Assert.Contains("You must upload an image", Do("tap NextCardView"));
            // "picture" sets the file that the camera or gallery option returns; option 0 here,
            // then 1, 0, 1 in the loop, covering both sources. These four uploads are read back as
            // pic, letter, officialid and proof[0].
            Do("picture " + picture, "tap CardAddProfilePicture", "item OptionsListViews 0", "tap NextCardView");
            foreach (string source in new[] { "1", "0", "1" })
                Do("tap CardAddProfilePicture", "item OptionsListViews " + source, "tap NextCardView");
            Do("type fullname Bob Lee", "type phone 5512345678", "tap flag", "type SearchEditText mexico", "item RecyclerView 0", "tap relationship", "item DeleteDialogListView 0");
            // With only the first reference filled, Next is refused.
            Assert.Contains("\"Check entered data\"", Do("tap NextCardView"));
            Do("type fullname_rp2 Carla Diaz", "type phone_rp2 600111222", "tap arrow_rp2", "type SearchEditText spain", "item RecyclerView 0",
                "tap relationship_rp2", "item DeleteDialogListView 3");
            Assert.StartsWith("MapActivity", Do("tap NextCardView"));

            var profile = await ServerProfile(email);
            // The date typed as yyyy-MM-dd comes back as yyyy/MM/dd, and program item 2 as
            // "bachelors".
            Assert.Equal(("1995/04/23", "bachelors", "UBC", "Mexican", 1500.0, "Quiet student"), ((string)profile["birthdate"], (string)profile["program"],
                (string)profile["university"], (string)profile["nationality"], (double)profile["budget"], (string)profile["bio"]));
            // Arrival and departure are compared in the app's own DateFormatWSReceive format.
            Assert.Equal((arrival.ToString(Common.Constants.DateFormatWSReceive), arrival.AddMonths(2).ToString(Common.Constants.DateFormatWSReceive), "1", "6045551234"),
                ((string)profile["desired_date_from"], (string)profile["desired_date_to"], (string)profile["phone_ccode"], (string)profile["phone"]));
            foreach (var url in new[] { profile["pic"], profile["letter"], profile["officialid"], profile["proof"][0] })
                Assert.Equal(File.ReadAllBytes(picture), await http.GetByteArrayAsync((string)url));
            // Compared as compact JSON, so key order and number format must match exactly;
            // relationship items 0 and 3 map to employer and family.
            Assert.Equal("[{\"phone_ccode\":\"52\",\"phone\":\"5512345678\",\"type\":\"employer\",\"full_name\":\"Bob Lee\"},"
                + "{\"phone_ccode\":\"34\",\"phone\":\"600111222\",\"type\":\"family\",\"full_name\":\"Carla Diaz\"}]", profile["references"].ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public async Task ProfileShowsItsItemsAndSavesEdits()
        {
            string email = SignUpOnPhone(), picture = PictureFile();
            // Skipping all nine steps leaves the profile empty apart from the sign-up data.
            for (int step = 1; step <= 9; step++)
                Do("tap ToolbarSkipTextView");
            string token = await Token(email);
            // The profile is filled through the API, so the test checks only how the phone shows
            // server data; each POST must answer result true.
            foreach (var (path, body) in new (string, object)[] {
                ("basic", new { birthdate = "1995/04/23", university = "UBC", program = "masters", nationality = "Mexican", budget = 1500.0 }),
                ("phone", new { phone_ccode = "52", phone = "5512345678" }), ("bio", new { bio = "Quiet student" }),
                ("references", new { references = new[] { new { phone_ccode = "1", phone = "4165550101", type = "employer", full_name = "Luis Ortega" },
                    new { phone_ccode = "52", phone = "5512340000", type = "family", full_name = "Rosa Ruiz" } } }) })
                Assert.True((bool)(await Call(HttpMethod.Post, "/profile/" + path, token, body))["result"]);

            string screen = Do("tap UserImageCardView", "tap ProfileCardView");
            // Display rules: code and phone joined with "+", the date spelled out, the program
            // capitalised, the budget with a thousands separator and CAD, missing documents as
            // "Not uploaded", and reference names joined by " - ".
            foreach (string shown in new[] { "+525512345678", "April 23, 1995", "Masters", "$ 1,500 CAD", "Quiet student", "Not uploaded", "Luis Ortega - Rosa Ruiz" })
                Assert.Contains($"\"{shown}\"", screen);
            Assert.Contains("#bioTextView \"Quiet student\"", Do("item profileRecyclerView 8"));
            // Saving the bio edit shows the new text in the result field.
            Assert.Contains("#DetailClothContentEachResult \"Tidy, no pets\"", Do("type bioTextView Tidy, no pets", "tap saveBtn"));
            // Item 13 opens the references edit, where the stored type "family" shows as "Family".
            Assert.Contains("#relationship_rp2 \"Family\"", Do("item profileRecyclerView 13"));
            Do("tap ToolbarBackCardView");

            // Item 2 is the password edit; mismatched fields are refused. After the matching save,
            // only the new password logs in.
            Assert.Contains("\"Check entered data\"", Do("item profileRecyclerView 2", "type PasswordEditText newpassword1", "type ConfirmPasswordEditText newpassword2", "tap saveBtn"));
            Assert.StartsWith("ProfileActivity", Do("type ConfirmPasswordEditText newpassword1", "tap saveBtn"));
            Assert.Null(await Token(email));
            Assert.NotNull(await Token(email, "newpassword1"));

            // The picture edit uploads the file through option 1, and the profile screen must show
            // the same URL the server stored.
            screen = Do("picture " + picture, "tap ChangePicTextView", "tap CardAddProfilePicture", "item OptionsListViews 1", "tap saveBtn");
            var profile = (await Call(HttpMethod.Get, "/profile", await Token(email, "newpassword1")))["value"]["profile"];
            Assert.Equal("Tidy, no pets", (string)profile["bio"]);
            Assert.Contains("#profilePic image=" + (string)profile["pic"], screen);
        }

        [Fact]
        public async Task CountryPickerSearchesAndSetsCodeAndFlag()
        {
            string email = SignUpOnPhone();
            for (int step = 1; step <= 9; step++)
                Do("tap ToolbarSkipTextView");
            // A user who skipped the phone step gets an empty code field.
            Assert.Contains("#phoneCodeTextView \"\"", Do("tap UserImageCardView", "tap ProfileCardView", "item profileRecyclerView 1"));

            string list = Do("tap btnCountryCode");
            Assert.StartsWith("CountriesActivity", list);
            // Two letters are expected to leave the list unfiltered, with Afghanistan still shown;
            // three letters narrow it.
            Assert.Contains("\"Afghanistan\"", Do("type SearchEditText sp"));
            list = Do("type SearchEditText spa");
            Assert.Contains("\"Spain\"", list);
            Assert.DoesNotContain("\"Afghanistan\"", list);
            // Choosing Spain sets the +34 code and the ES flag.
            string edit = Do("item RecyclerView 0");
            Assert.Contains("#phoneCodeTextView \"+34\"", edit);
            Assert.Contains("flag/ES.png", edit);
            // The saved phone shows with "+" and the code, but the server stores the code without
            // it.
            Assert.Contains("\"+34600111222\"", Do("type phoneTextView 600111222", "tap saveBtn"));
            var profile = await ServerProfile(email);
            Assert.Equal(("34", "600111222"), ((string)profile["phone_ccode"], (string)profile["phone"]));
        }
    }
}
