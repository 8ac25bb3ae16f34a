/*
 * Display model of a rental property, used by the applications and favorites lists. Raw values sit
 * in public fields and are formatted on read. FeaturesDescription joins the type, size and enabled
 * amenities, NameAndAge joins the landlord's name and age, and Address title-cases the stored
 * address.
 */
using Common;
using Newtonsoft.Json;
using Dorvedor;
using Dorvedor.Models;
using System;
using System.Collections.Generic;
using Dorvedor.CloudModels;
using System.Globalization;

namespace Dorvedor
{
    public class PropertyItem
    {
        public string ID;
        public string Type;
        public double Budget;
        public double LivingSpace;
        public int Bedrooms;
        public float Baths;
        public int ParkingSpots;
        public double Maintenance;
        public string Description;
        /// <summary>
        /// Builds a comma-separated list such as "Apartment, 850 ft2, 2 rooms, elevator"; counts of
        /// zero, but for the living space, and false flags are left out.
        /// </summary>
        public string FeaturesDescription
        {
            get
            {
                string features = "";
                // Type must be non-null, since ToTitleCase throws on null.
                features += CultureInfo.GetCultureInfo("en-CA").TextInfo.ToTitleCase(Type) + ", ";
                features += LivingSpace.ToString() + " ft2, ";
                if (Bedrooms > 0) features += Bedrooms.ToString() + " rooms, ";
                if (Baths > 0) features += Baths.ToString() + " baths, ";
                if (ParkingSpots > 0) features += ParkingSpots.ToString() + " parking spots, ";
                if (PrivateSecurity) features += "private security, ";
                if (Elevator) features += "elevator, ";
                if (LaundryRoom) features += "laundry room, ";
                if (Furnished) features += "furnished, ";
                if (OwnBackyard) features += "own backyard, ";
                if (Gym) features += "gym, ";
                if (CommonGarden) features += "common garden, ";
                if (LoungeRoom) features += "lounge room, ";
                if (PetFriendly) features += "pet friendly, ";
                // Appending "*" turns the final ", " into ", *", which the replace deletes; for
                // example, "Apartment, 850 ft2, *" becomes "Apartment, 850 ft2".
                features = (features + "*").Replace(", *", "");
                return features;
            }
        }
        /// <summary>
        /// Raw address behind the Address property, kept as it was set.
        /// </summary>
        public string address;

        public List<PropertyPhoto> Photos;
        public DateTime? LandlordBirthdate;
        public string LandlordPic;
        public string LandlordName;
        public string LandlordSurname;
        /// <summary>
        /// Yields "Name Surname", followed by ", " and the age from DatetimeHelper.GetAge when
        /// LandlordBirthdate is set.
        /// </summary>
        public string NameAndAge
        {
            get
            {
                string nameAge = LandlordName + " " + LandlordSurname;
                if (LandlordBirthdate != null)
                {
                    nameAge += ", " + Common.DatetimeHelper.GetAge(LandlordBirthdate.Value);
                }
                return nameAge;
            }
        }

        public string LandlordBio;
        public bool PrivateSecurity;
        public bool Elevator;
        public bool LaundryRoom;
        public bool Furnished;
        public bool OwnBackyard;
        public bool Gym;
        public bool CommonGarden;
        public bool LoungeRoom;
        public bool PetFriendly;
        /// <summary>
        /// Flags from here on are not part of FeaturesDescription.
        /// </summary>
        public bool BusinessCenter;
        public bool OnSiteLaundry;
        public bool Storage;
        public bool PackageServices;
        public bool SwimmingPool;
        public bool WheelchairAccesible;
        public bool OutdoorSpaces;
        public bool WalkInCloset;
        public bool CentralHeat;
        public bool Internet;
        public bool AirConditioning;
        public bool Balcony;
        public bool Deck;
        public bool Utilities;
        public string SignPath;
        /// <summary>
        /// Reading needs address to be set, since Replace on null throws. Underscores become spaces
        /// and words are title-cased, so "main_street, toronto" reads "Main Street, Toronto".
        /// </summary>
        public string Address { get => CultureInfo.GetCultureInfo("en-CA").TextInfo.ToTitleCase(address.Replace("_", " ")); set => address = value; }
        public DateTime From;
        public DateTime To;
        public bool Cosigner;

        public PropertyLocation Location;

        public class PropertyPhoto
        {
            public string Url;
            public string Type;
        }


        public class PropertyLocation
        {
            public double Latitude;
            public double Longitude;
        }
    }
}
