/*
 * Pins down, with xUnit facts, the rules the view models apply: a stay's minimum length, card
 * field checks, listing filters and country look-up by name or dialing code. Each fact builds its
 * view model directly and asserts on return values or on the collections the calls fill; the
 * filter fact also counts success callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dorvedor;
using Xunit;

namespace Dorvedor.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the stay's length, the card check, the listing filters and the
    /// country look-up.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void StayMustLastAtLeastOneWholeMonth()
        {
            Assert.True(ProfileViewModel.CheckArrivalAndDepartureDate(new DateTime(2027, 1, 15), new DateTime(2027, 2, 15)));
            // Feb 10 to Mar 5 is 23 days, short of a month, so it fails, while Jan 15 to Feb 15
            // above shows an exact calendar month passes.
            Assert.False(ProfileViewModel.CheckArrivalAndDepartureDate(new DateTime(2027, 2, 10), new DateTime(2027, 3, 5)));
            Assert.True(ProfileViewModel.CheckArrivalAndDepartureDate(new DateTime(2027, 3, 20), new DateTime(2027, 1, 15)));
        }

        [Fact]
        public void CardCheckReportsTheLastFailingField()
        {
            var vm = new ApplicationsViewModel(null);
            Assert.True(vm.CheckInfoCard("Ana Ruiz", "4242424242424242", "123", "08/29").Status);
            Assert.Equal("Cardholder is empty", vm.CheckInfoCard("", "4242424242424242", "123", "08/29").Message);
            Assert.Equal("Incorrect card number", vm.CheckInfoCard("Ana", "42424242", "123", "08/29").Message);
            Assert.Equal("Incorrect CCV", vm.CheckInfoCard("Ana", "4242424242424242", "12", "08/29").Message);
            // With every field invalid the message names the expiration date, so each later check
            // overwrites the earlier message rather than stopping at the first; "8/29" without a
            // leading zero counts as invalid.
            var all = vm.CheckInfoCard("", "4", "1", "8/29");
            Assert.Equal(("Incorrect expiration date", false), (all.Message, all.Status));
        }

        /// <summary>
        /// Counts OnSuccess calls so the last assertion can check that each FilterProperties call
        /// reports success, even when it leaves no items.
        /// </summary>
        class Listener : PropertiesViewModel.IViewListener
        {
            public int Calls;
            public void OnSuccess() { Calls++; }
            public void OnFail(string message) { }
        }

        /// <summary>
        /// Groups 0 to 4 hold four flags each and group 5 holds eight; with all flags false nothing
        /// is filtered out, as the first assertion shows.
        /// </summary>
        static Dictionary<int, List<bool>> NoFilters()
        {
            var filters = new Dictionary<int, List<bool>>();
            for (int i = 0; i < 5; i++) { filters[i] = new List<bool> { false, false, false, false }; }
            filters[5] = Enumerable.Repeat(false, 8).ToList();
            return filters;
        }

        [Fact]
        public void FiltersNarrowWithinAndAcrossGroups()
        {
            var listener = new Listener();
            var vm = new PropertiesViewModel(listener);
            vm.FullItems = new ObservableCollection<PropertyItem>
            {
                new PropertyItem { ID = "a", Type = "house", Budget = 850, LivingSpace = 400, Bedrooms = 1, ParkingSpots = 0, Gym = true },
                new PropertyItem { ID = "b", Type = "apartment", Budget = 1200, LivingSpace = 700, Bedrooms = 2, ParkingSpots = 1, Elevator = true },
                new PropertyItem { ID = "c", Type = "apartment", Budget = 3500, LivingSpace = 1500, Bedrooms = 4, ParkingSpots = 3 },
            };
            var filters = NoFilters();
            vm.FilterProperties(filters);
            Assert.Equal(3, vm.Items.Count);

            // One flag in group 1 drops c, whose budget is 3500, and keeps a and b in their
            // FullItems order.
            filters[1][1] = true;
            vm.FilterProperties(filters);
            Assert.Equal(new[] { "a", "b" }, vm.Items.Select(e => e.ID));

            // Flags in different groups must all match, so adding these two leaves nothing.
            filters[0][1] = true;
            filters[4][3] = true;
            vm.FilterProperties(filters);
            Assert.Empty(vm.Items);

            filters = NoFilters();
            filters[3][3] = true;
            filters[4][3] = true;
            vm.FilterProperties(filters);
            Assert.Equal("c", vm.Items.Single().ID);
            // GetItemById searches only the filtered Items, so a, now filtered out, is not found.
            Assert.Null(vm.GetItemById("a"));

            filters = NoFilters();
            filters[2][2] = filters[2][3] = true;
            filters[5][1] = filters[5][5] = true;
            vm.FilterProperties(filters);
            Assert.Empty(vm.Items);
            // Flags within one group widen the match: adding a third flag to group 2 brings a
            // back.
            filters[2][0] = true;
            vm.FilterProperties(filters);
            Assert.Equal("a", vm.GetItemById("a").ID);
            Assert.Equal(6, listener.Calls);
        }

        [Fact]
        public void CountriesAreFoundByNameAndDialingCode()
        {
            var vm = new ProfileViewModel();
            vm.LoadCountries("can");
            Assert.Contains(vm.ItemsCountry, c => c.a2_iso == "CA");
            Assert.All(vm.ItemsCountry, c => Assert.Contains("can", c.name.ToLower()));
            Assert.Equal("Jamaica", vm.GetCountryByPhoneCode("1876").name);
            // The dialing code is matched without a leading plus, so "+1" finds nothing.
            Assert.Null(vm.GetCountryByPhoneCode("+1"));
            vm.LoadCountries();
            Assert.True(vm.ItemsCountry.Count > 200);
            // With no search text the full list loads, ordered by name under the current culture.
            Assert.Equal(vm.ItemsCountry.OrderBy(c => c.name, StringComparer.CurrentCulture).Select(c => c.name), vm.ItemsCountry.Select(c => c.name));
        }
    }
}
