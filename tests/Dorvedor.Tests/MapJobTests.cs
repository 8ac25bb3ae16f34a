/*
 * Drives the stub phone through the map, filter and favourite flows. It sends text commands
 * through DeviceFixture.Do and checks substrings of the screen dump that comes back. Each phone
 * test starts a phone with an empty data folder, as a guest through GuestCardView or as a new
 * tenant through SignedUp, so the only state shared between tests is what the server keeps. The
 * last two tests skip the phone and drive the view models through a Session: one changes server
 * data behind the phone's back, the other points at port 1 of the local host.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Device;
using Xunit;
using static Dorvedor.Tests.DeviceFixture;

namespace Dorvedor.Tests
{
    /// <summary>
    /// Jobs A3 (the map), A4 (the filter) and A5 (favourites) on the phone, as a person does them.
    /// </summary>
    [Collection("Device")]
    public class MapJobTests
    {
        /// <summary>
        /// Listing ids in the 24-hex-digit form that Pins matches. "marker" commands open these
        /// listings, and assertions find their pins by id.
        /// </summary>
        const string King = "6a0b1c2d3e4f5a6b7c8d9e01", Brunswick = "6a0b1c2d3e4f5a6b7c8d9e02", Front = "6a0b1c2d3e4f5a6b7c8d9e03";

        /// <summary>
        /// A fresh phone signed up as a new tenant who left the nine steps for later: the map.
        /// </summary>
        static string SignedUp(string email)
        {
            // This leaves the phone on the first of the nine sign-up steps.
            SignUpOnPhone(email);
            // Each skip passes one step, so nine skips end on the map; if the number of steps
            // changes, this count must change too.
            return Do(Enumerable.Repeat("tap ToolbarSkipTextView", 9).ToArray());
        }

        /// <summary>
        /// Counts lines that start with pin followed by a quoted 24-hex-digit id; Multiline makes ^
        /// match at each line start. The "My location" pin has no such id and is not counted, so a
        /// guest map with five listings gives 5.
        /// </summary>
        static int Pins(string screen) => Regex.Matches(screen, "^pin \"[0-9a-f]{24}\"", RegexOptions.Multiline).Count;

        [Fact]
        public void A3_MapPinsPanelCircleLocationSearchMenu()
        {
            Phone.Start(NewDataDir());
            // With no filter set, the guest map shows all five listings.
            Assert.Equal(5, Pins(Do("tap GuestCardView")));
            // Opening a listing by its marker shows the info panel and switches that pin to the
            // visited icon.
            string info = Do("marker " + King);
            Assert.Contains("#PropertyInfo_Address \"120 King St W, Toronto\"", info);
            Assert.Contains("#Image image=http://127.0.0.1:5080/files/listing_1_mainroom.png", info);
            Assert.Contains($"pin \"{King}\" 43.6487,-79.3832 MapPinIconVisited", info);
            // "item titles N" picks the Nth entry of the panel's title list, which switches the
            // panel to details (1) or landlord (2).
            Assert.Contains("#PropertyDetails_Elevator image=ic_check", Do("item titles 1"));
            Assert.Contains("#landLordName \"Margaret Chen", Do("item titles 2"));
            // Guests may not contact or apply; they get the sign-up prompt and stay on the panel.
            Assert.Contains("snackbar: \"Signup to continue\"", Do("tap contact_apply_cardView"));
            // Switching back to the first title is needed before tapping Image opens the gallery.
            string gallery = Do("item titles 0", "tap Image");
            Assert.StartsWith("GalleryActivity", gallery);
            Assert.Contains("#item_categoria \"Floorplan\"", gallery);
            Assert.Contains("#item_categoria \"garden\"", gallery);
            Assert.StartsWith("MapActivity", Do("back", "tap BackCardView"));

            // A map click draws a 5000 m circle at that point. Here the unvisited pin is expected
            // at 100x100 and the visited one at 60x60.
            string circle = Do("mapclick 43.70 -79.40");
            Assert.Contains("circle 43.7,-79.4 radius 5000 m", circle);
            Assert.Contains($"pin \"{Brunswick}\" 43.664,-79.4045 MapPinIcon 100x100", circle);
            Assert.Contains($"pin \"{King}\" 43.6487,-79.3832 MapPinIconVisited 60x60", circle);
            Assert.Contains("camera 43.644,-79.3839 zoom 17.2", Do("tap SearchCardView", "type SearchEditText CN Tower", "editor SearchEditText"));
            // A place the search cannot resolve leaves the camera and shows a snackbar.
            Assert.Contains("snackbar: \"Not found\"", Do("type SearchEditText Nowhereville", "editor SearchEditText"));
            // "location" sets the device position, and MyLocationCardView places a pin there at
            // zoom 15.
            string located = Do("location 43.6426 -79.3871", "tap MyLocationCardView");
            Assert.Contains("pin \"My location\" 43.6426,-79.3871", located);
            Assert.Contains("camera 43.6426,-79.3871 zoom 15", located);
            // A second position must move the pin, not leave it at the first.
            Assert.Contains("pin \"My location\" 43.65,-79.38", Do("location 43.65 -79.38", "tap MyLocationCardView"));

            Assert.Contains("share \"Share Dorvedor\": Try Dorvedor app http://app.example/", Do("tap UserImageCardView", "tap ShareTextView"));
            Assert.StartsWith("TermsAndConditionsActivity", Do("tap TermsAndConditionsTextView"));
            Do("back");
            // Each of these user-menu entries keeps a guest on the map with the sign-up prompt.
            foreach (string id in new[] { "ProfileTextView", "VisitedCardView", "FavoriteTextView" })
            {
                string prompt = Do("tap " + id);
                Assert.StartsWith("MapActivity", prompt);
                Assert.Contains("snackbar: \"Signup to continue\"", prompt);
            }
            Assert.StartsWith("LoginActivity", Do("tap LogoutTextView", "tap AcceptTextView"));
        }

        [Fact]
        public void A4_FilterNarrowsThePinsKeepsItsChoicesAndClears()
        {
            Phone.Start(NewDataDir());
            Do("tap GuestCardView", "tap FilterCardView");
            // parking spots "1" (the fifth group's second item), then "Apartment"
            string map = Do("tap cardViewUnselected 15", "tap cardViewUnselected 1", "tap filterActionCardView");
            Assert.StartsWith("MapActivity", map);
            Assert.Equal(1, Pins(map));
            Assert.Contains($"pin \"{King}\"", map);
            string filter = Do("tap FilterCardView");
            // Reopening the filter shows both earlier choices still selected, with the Apartment
            // card on its orange icon.
            Assert.Equal(2, Regex.Matches(filter, "#cardViewSelected").Count);
            Assert.Matches("#cardViewSelected\\s+ImageView #Unselected image=ic_building_orange", filter);
            // Skip on the filter screen clears every choice: all five pins return, and the filter
            // then shows nothing selected.
            Assert.Equal(5, Pins(Do("tap ToolbarSkipTextView")));
            Assert.DoesNotContain("#cardViewSelected", Do("tap FilterCardView"));
        }

        [Fact]
        public void A5_FavouriteAddedListedShownAndRemoved()
        {
            // A new email on each run keeps the sign-up from clashing with users the server
            // already holds.
            SignedUp($"a5{Guid.NewGuid():N}@test.example");
            string added = Do("marker " + Front, "tap FavoriteDetailsImageView");
            Assert.Contains("#FavoriteCompletedDetailsImageView", added);
            Assert.Contains("snackbar: \"Favourite added\"", added);
            // The list is reached through the user menu after closing the listing panel.
            string list = Do("tap BackCardView", "tap UserImageCardView", "tap FavoriteTextView");
            Assert.StartsWith("FavoriteActivity", list);
            Assert.Contains("#addressTextView \"300 Front St W, Toronto\"", list);
            string shown = Do("item recyclerView 0");
            Assert.StartsWith("MapActivity", shown);
            Assert.Contains("#PropertyInfo_Address \"300 Front St W, Toronto\"", shown);
            // Opening a favourite returns to the map with its panel open and no navigation drawer.
            Assert.DoesNotContain("#navigationView", shown);
            string removed = Do("tap FavoriteCompletedDetailsImageView");
            Assert.Contains("#FavoriteDetailsImageView", removed);
            Assert.Contains("snackbar: \"Favourite removed\"", removed);
            Assert.Contains("#emptyView \"You have no favourites yet\"", Do("tap UserImageCardView", "tap FavoriteTextView"));
        }

        /// <summary>
        /// A favourite whose pin the filter hides is not shown (no crash); one already removed on
        /// another device fails to be removed here and its icon stays filled.
        /// </summary>
        [Fact]
        public async Task A5_HiddenOrGoneFavouriteIsRefused()
        {
            string email = $"a5e{Guid.NewGuid():N}@test.example";
            SignedUp(email);
            Do("marker " + Front, "tap FavoriteDetailsImageView", "tap BackCardView");
            // Filter choice 0 hides this listing's pin, so opening the favourite finds no property
            // and shows no panel.
            Do("tap FilterCardView", "tap cardViewUnselected 0", "tap filterActionCardView");
            string hidden = Do("tap UserImageCardView", "tap FavoriteTextView", "item recyclerView 0");
            Assert.Contains("snackbar: \"Property not found\"", hidden);
            Assert.DoesNotContain("#PropertyInfoRelativeLayout", hidden);

            // A second session acts as another device: it logs in as the same user, and Next waits
            // for the login's outcome event.
            var other = new Session(URL.DefaultURL);
            other.Vm(new LoginViewModel(other) { User = email, Password = "password123" }).OnLoginClick();
            Assert.Equal("OnLoginSuccess", await other.Next("OnLogin"));
            var favorites = other.Vm(new FavoriteViewModel(other));
            await favorites.ExecuteLoadItemsCommand();
            // Single requires exactly one favourite.
            await favorites.RemoveFavorite(favorites.Items.Single());

            // The phone has not reloaded since, so its panel still shows the filled icon; the
            // server refuses the removal and the icon stays filled.
            Do("tap FilterCardView", "tap ToolbarSkipTextView", "marker " + Front);
            string refused = Do("tap FavoriteCompletedDetailsImageView");
            Assert.Contains("#FavoriteCompletedDetailsImageView", refused);
            Assert.Contains("snackbar: \"Favourite could not be removed\"", refused);
        }

        [Fact]
        public async Task RemovingAFavouriteWithoutTheServerReportsARemoveFailure()
        {
            // No server is expected on port 1, so the remove call fails. The Events list must hold
            // only OnRemoveFail.
            var s = new Session("http://127.0.0.1:1");
            await s.Vm(new FavoriteViewModel(s)).RemoveFavorite(new FavoriteItem { FavoriteId = "f1" });
            Assert.Equal(new[] { "OnRemoveFail" }, s.Events);
        }
    }
}
