/*
 * Loads the user's profile from the /profile endpoint, turns it into a ProfileCompleteInfo and a
 * fixed list of display rows, and sends edits back one section at a time. Each ValidateAndSend
 * method checks its input locally, serializes a JSON body, posts it to its own /profile/... path
 * and returns the server's result flag. Failures and loading state are reported through the view
 * listener. MapPrograms and MapRelationship translate between the labels the user sees and the
 * codes the server stores, in both directions. Country data comes from an embedded countries.json
 * resource and is filtered into ItemsCountry. The inherited Url property is overwritten before
 * every request.
 */
using Common;
using Common.Helpers;
using Newtonsoft.Json;
using Dorvedor.CloudModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using static Dorvedor.CloudModels.Countries;

namespace Dorvedor
{
    /// <summary>
    /// Items and ItemsCountry are created once in the constructors and then cleared and refilled in
    /// place, so views bound to these collection objects see every reload without rebinding.
    /// </summary>
    public class ProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// OnFail carries a user-facing message. OnLoadingStart and OnLoadingFinish bracket each
        /// post, and OnLoadingFinish is called from a finally block, so it fires on success, on a
        /// rejected result and on an exception alike.
        /// </summary>
        public interface IViewListener
        {
            void OnFail(string message);
            void OnLoadingStart();
            void OnLoadingFinish();
        }

        /// <summary>
        /// ValidateAndSendStep5 casts the listener to this type to hand over the URL of the
        /// uploaded picture, so a listener must implement it for that step to deliver the URL.
        /// </summary>
        public interface IViewListenerProfilePhoto : IViewListener
        {
            void SaveProfilePhoto(string url);
        }

        /// <summary>
        /// Set only by the listener constructor. Methods that report failures or loading state call
        /// it without a null check, so an instance built with the parameterless constructor suits
        /// the country lookups and the list properties.
        /// </summary>
        private IViewListener ViewListener { get; set; }

        /// <summary>
        /// Rebuilt by ExecuteLoadItemsCommand, and rows appear in the order they are added there.
        /// </summary>
        public ObservableCollection<ProfileItem> Items { get; set; }

        /// <summary>
        /// Holds the result of the last LoadCountries call; GetCountryByPhoneCode also overwrites
        /// it as a side effect.
        /// </summary>
        public ObservableCollection<CountryInfo> ItemsCountry { get; set; }

        /// <summary>
        /// Replaced each time ExecuteLoadItemsCommand parses a profile; the display strings in
        /// Items are derived from it.
        /// </summary>
        public ProfileCompleteInfo ProfileInfo { get; set; }

        /// <summary>
        /// Keys are display labels and values are server codes. Loading looks a label up by its
        /// value with FirstOrDefault, so an unknown server code gives a default KeyValuePair whose
        /// Key is null, shown as "-". Sending uses the indexer, so a label not in the map throws
        /// KeyNotFoundException, which the caller's catch reports as a generic error.
        /// </summary>
        public Dictionary<string, string> MapPrograms = new Dictionary<string, string>()
        {
            { "Language", "language" },
            { "Diploma", "diploma" },
            { "Bachelor's", "bachelors" },
            { "Post-Grad", "post_grad" },
            { "Masters", "masters" },
            { "PHD", "phd" },
        };
        
        /// <summary>
        /// Works like MapPrograms but for reference types. An unknown server type leaves
        /// ReferencesInfo.Relationship null, and an unknown label throws inside
        /// ValidateAndSendStep9.
        /// </summary>
        public Dictionary<string, string> MapRelationship = new Dictionary<string, string>()
        {
            { "Employer", "employer" },
            { "Co-worker", "co_worker" },
            { "Previous landlord", "previous_landlord" },
            { "Family", "family" },
            { "Other", "other" },
        };

        /// <summary>
        /// Leaves ViewListener unset; see the note on that property.
        /// </summary>
        public ProfileViewModel()
        {
            Items = new ObservableCollection<ProfileItem>();
            ItemsCountry = new ObservableCollection<CountryInfo>();
        }

        public ProfileViewModel(IViewListener viewListener)
        {
            Items = new ObservableCollection<ProfileItem>();
            ItemsCountry = new ObservableCollection<CountryInfo>();
            ViewListener = viewListener;
        }

        /// <summary>
        /// Any exception here, whether from the request, JSON parsing, a missing part of the
        /// response or a date parse, is caught and turned into the retry message. Items is cleared
        /// only after ProfileInfo has been built, so a failure before that point leaves the
        /// previous rows on screen.
        /// </summary>
        public async Task ExecuteLoadItemsCommand()
        {
            try
            {
                Url = $"/profile";
                // The profile sits under value.profile in the response; a null link in that chain
                // throws NullReferenceException, which the catch below reports.
                Profile profile = JsonConvert.DeserializeObject<Profile>(await CloudConnection.GetAsync(this, Url, "", URL.Headers));
                CloudModels.ProfileInfo profile_info = profile.value.profile;
                List<ReferencesInfo> referencesList = new List<ReferencesInfo>();
                // A missing references array becomes an empty list, which keeps the
                // References.Count checks below from failing.
                if (profile_info.references != null)
                {
                    foreach (ProfileReferences reff in profile_info.references)
                    {
                        // The type code is mapped back to its label, for example "co_worker"
                        // becomes "Co-worker"; an unmapped code leaves Relationship null.
                        referencesList.Add(new ReferencesInfo()
                        {
                            FullName = reff.full_name,
                            Phone = reff.phone,
                            PhoneCode = reff.phone_ccode,
                            Relationship = MapRelationship.Where(x => x.Value == reff.type).FirstOrDefault().Key,
                        });
                    }
                }
                // Server dates arrive as "yyyy/MM/dd" strings. A null or empty string leaves the
                // field at its default with no value, so the display text for that date is empty.
                // Program is mapped back the same way as the reference types, for example
                // "post_grad" becomes "Post-Grad".
                ProfileInfo = new ProfileCompleteInfo()
                {
                    Name = profile_info.name,
                    Surname = profile_info.surname,
                    Birthdate = !string.IsNullOrEmpty(profile_info.birthdate) ? Functions.GetDatetimeFromString(profile_info.birthdate, "yyyy/MM/dd") : default,
                    Budget = profile_info.budget,
                    DesiredDateFrom = !string.IsNullOrEmpty(profile_info.desired_date_from) ? Functions.GetDatetimeFromString(profile_info.desired_date_from, "yyyy/MM/dd") : default,
                    DesiredDateTo = !string.IsNullOrEmpty(profile_info.desired_date_to) ? Functions.GetDatetimeFromString(profile_info.desired_date_to, "yyyy/MM/dd") : default,
                    Email = profile_info.email,
                    Nationality = profile_info.nationality,
                    OfficialID = profile_info.officialid,
                    Letter = profile_info.letter,
                    Phone = profile_info.phone,
                    PhoneCode = profile_info.phone_ccode,
                    Pic = profile_info.pic,
                    Studies = profile_info.studies,
                    University = profile_info.university,
                    References = referencesList,
                    ProofOfIncome = profile_info.proof,
                    Program = MapPrograms.Where(x => x.Value == profile_info.program).FirstOrDefault().Key,
                    Bio = profile_info.bio,
                };

                // Cleared here rather than earlier so the old rows survive any failure while
                // building ProfileInfo.
                Items.Clear();

                // Birthdate is shown with Constants.DateFormat, while the desired dates use
                // Constants.DateFormatNoDay. A missing date becomes an empty string, so a profile
                // with neither desired date shows " - " in that row.
                string birth_date = ProfileInfo.Birthdate.HasValue ? ProfileInfo.Birthdate.Value.ToString(Constants.DateFormat) : "";

                string desired_from = ProfileInfo.DesiredDateFrom.HasValue ? ProfileInfo.DesiredDateFrom.Value.ToString(Constants.DateFormatNoDay) : "";
                
                string desired_to = ProfileInfo.DesiredDateTo.HasValue ? ProfileInfo.DesiredDateTo.Value.ToString(Constants.DateFormatNoDay) : "";
                
                // Shows "-" when either the code or the number is empty or the literal "0".
                // Otherwise "+" is prefixed to the two parts joined, for example code "1" and
                // number "2345" give "+12345".
                string phone = string.IsNullOrEmpty(ProfileInfo.PhoneCode) || ProfileInfo.PhoneCode == "0" || string.IsNullOrEmpty(ProfileInfo.Phone) || ProfileInfo.Phone == "0" ? "-" : "+" + ProfileInfo.PhoneCode + ProfileInfo.Phone;
                
                // Two or more references give the first two names joined, as in "Ann - Bo", and
                // any beyond two are not shown. One reference gives its name alone, and none gives
                // "-".
                string references = ProfileInfo.References.Count > 1 ? ProfileInfo.References[0].FullName + " - " + ProfileInfo.References[1].FullName
                    : ProfileInfo.References.Count > 0 ? ProfileInfo.References[0].FullName : "-";


                Items.Add(new ProfileItem()
                {
                    ProfileField = ProfileField.Email,
                    Title = "Email",
                    Description = ProfileInfo.Email,
                });
                Items.Add(new ProfileItem()
                {
                    ProfileField = ProfileField.MobilePhone,
                    Title = "Mobile Phone",
                    Description = phone,
                });
                // A fixed mask is shown because the password is never part of the loaded profile.
                Items.Add(new ProfileItem()
                {
                    ProfileField = ProfileField.Password,
                    Title = "Password",
                    Description = "************",
                });
                Items.Add(new ProfileItem()
                {
                    ProfileField = ProfileField.Birthdate,
                    Title = "Birthdate",
                    Description = birth_date,
                });
                // A null label, from an empty or unmapped program code, is shown as "-".
                Items.Add(new ProfileItem()
                {
                    ProfileField = ProfileField.Program,
                    Title = "Program",
                    Description = string.IsNullOrEmpty(ProfileInfo.Program) ? "-" : ProfileInfo.Program,
                });
                Items.Add(new ProfileItem()
                {
                    ProfileField = ProfileField.University,
                    Title = "University",
                    Description = string.IsNullOrEmpty(ProfileInfo.University) ? "-" : ProfileInfo.University,
                });
                Items.Add(new ProfileItem()
                {
                    ProfileField = ProfileField.Nationality,
                    Title = "Nationality",
                    Description = ProfileInfo.Nationality,
                });
                // The budget's default ToString text is passed through Functions.NumberFormat and
                // then wrapped in "$ " and " CAD".
                Items.Add(new ProfileItem()
                {
                    ProfileField = ProfileField.Budget,
                    Title = "Budget",
                    Description = "$ " + Functions.NumberFormat(ProfileInfo.Budget.ToString()) + " CAD",
                });
                Items.Add(new ProfileItem()
                {
                    ProfileField = ProfileField.Bio,
                    Title = "Bio",
                    Description = ProfileInfo.Bio,
                });
                Items.Add(new ProfileItem()
                {
                    ProfileField = ProfileField.DesireDates,
                    Title = "Desired Dates",
                    Description = desired_from + " - " + desired_to,
                });
                // This row and the ID row only report whether the server returned a non-empty
                // value; the document itself is not shown.
                Items.Add(new ProfileItem()
                {
                    ProfileField = ProfileField.Letter,
                    Title = "Letter of Acceptance",
                    Description = !string.IsNullOrEmpty(ProfileInfo.Letter) ? "Uploaded correctly" : "Not uploaded",
                });
                Items.Add(new ProfileItem()
                {
                    ProfileField = ProfileField.ID,
                    Title = "ID",
                    Description = !string.IsNullOrEmpty(ProfileInfo.OfficialID) ? "Uploaded correctly" : "Not uploaded",
                });
                // ProofOfIncome is a collection, and a null or empty collection counts as not
                // uploaded.
                Items.Add(new ProfileItem()
                {
                    ProfileField = ProfileField.ProofOfIncome,
                    Title = "Proof of income",
                    Description = ProfileInfo.ProofOfIncome != null && ProfileInfo.ProofOfIncome.Count > 0 ? "Uploaded correctly" : "Not uploaded",
                });
                Items.Add(new ProfileItem()
                {
                    ProfileField = ProfileField.References,
                    Title = "References",
                    Description = references,
                });
            }
            catch (Exception)
            {
                // All load failures end here with the same message, whatever their cause.
                ViewListener.OnFail("Cannot load profile, retry in a few minutes");
            }
        }

        /// <summary>
        /// The embedded resource is read and deserialized again on every call, with nothing cached.
        /// Its manifest name is the assembly's simple name followed by ".countries.json". If no
        /// resource has that name, GetManifestResourceStream returns null and the StreamReader
        /// constructor throws ArgumentNullException, which this method does not catch.
        /// </summary>
        public void LoadCountries(string search = "", string phoneCodeSearch = "")
        {
            var assembly = typeof(ProfileViewModel).GetTypeInfo().Assembly;
            var resourceName = "countries.json";

            Countries countries;
            using (StreamReader stream = new StreamReader(assembly.GetManifestResourceStream(assembly.GetName().Name + "." + resourceName)))
            {
                countries = JsonConvert.DeserializeObject<Countries>(stream.ReadToEnd());
            }
            IEnumerable<CountryInfo> filter;

            // A name search takes precedence over a phone-code search. The name match is a
            // case-insensitive substring test done through ToLower, so "can" matches "Canada". The
            // phone-code match is an exact string comparison, so phoneCodeSearch must be formatted
            // the same way as dialing_code.
            if (!string.IsNullOrEmpty(search))
            {
                filter = countries.countries.Where(e => e.name.ToLower().Contains(search.ToLower()));
            }
            else if (!string.IsNullOrEmpty(phoneCodeSearch))
            {
                filter = countries.countries.Where(e => e.dialing_code == phoneCodeSearch);
            }
            else
            {
                filter = countries.countries;
            }

            // Sorting after filter is assigned still works, because Where is deferred. The foreach
            // below enumerates the list after it has been sorted, so ItemsCountry always comes out
            // in name order, whichever branch was taken. String.Compare here uses the current
            // culture.
            countries.countries.Sort((CountryInfo p, CountryInfo q) => { return String.Compare(p.name, q.name); });

            // Items are added one at a time, so a bound view receives one change notification per
            // country.
            ItemsCountry.Clear();
            foreach (CountryInfo item in filter)
            {
                ItemsCountry.Add(item);
            }
        }

        /// <summary>
        /// Replaces ItemsCountry with the countries whose dialing_code equals phoneCode. It returns
        /// the first match in name order, or null when there is none.
        /// </summary>
        public CountryInfo GetCountryByPhoneCode(string phoneCode)
        {
            LoadCountries("", phoneCode);
            return ItemsCountry.FirstOrDefault();
        }

        /// <summary>
        /// Builds a new list on every get from MapPrograms' keys in the dictionary's enumeration
        /// order. The chosen label is passed back to ValidateAndSendStep1, which looks it up with
        /// the indexer, so these are the only labels that are sure to pass.
        /// </summary>
        public List<string> ProgramList
        {
            get
            {
                List<string> list = new List<string>();
                foreach (KeyValuePair<string, string> pair in MapPrograms)
                {
                    list.Add(pair.Key);
                }
                return list;
            }
        }

        /// <summary>
        /// Returns the MapRelationship labels that ValidateAndSendStep9 can map to server codes.
        /// </summary>
        public List<string> RelationshipList
        {
            get
            {
                List<string> list = new List<string>();
                foreach (KeyValuePair<string, string> pair in MapRelationship)
                {
                    list.Add(pair.Key);
                }
                return list;
            }
        }

        /// <summary>
        /// Birthdate must be strictly before now minus 15 years and strictly after now minus 75
        /// years. Because DateTime.Now keeps the time of day, a midnight birthdate exactly 15 years
        /// before today passes: midnight is earlier than the current time on that date. Budget is
        /// sent without any range check.
        /// </summary>
        public async Task<bool> ValidateAndSendStep1(string University, string Program, string Nationality, double Budget, DateTime Birthdate)
        {
            DateTime latestBirthdate = DateTime.Now.AddYears(-15);
            DateTime earliestBirthdate = DateTime.Now.AddYears(-75);
            bool Older = Birthdate < latestBirthdate;
            bool Younger = Birthdate > earliestBirthdate;
            // The age message takes priority; the empty-field message is shown only when the age
            // is within range.
            if (string.IsNullOrEmpty(University) || string.IsNullOrEmpty(Program)
                || string.IsNullOrEmpty(Nationality) || !Older || !Younger)
            {
                if (!Older || !Younger)
                {
                    ViewListener.OnFail("The age must be over 16 and under 76");
                }
                else
                {
                    ViewListener.OnFail("Check entered data");
                }

                return false;
            }

            bool res = false;

            try
            {
                // Inside the try, an unknown Program label throws KeyNotFoundException and is
                // reported as "Error has been occurred". Birthdate uses
                // Constants.DateFormatWSReceive, the format used for every date sent to the
                // server.
                var data = new ProfilePostStep1()
                {
                    birthdate = Birthdate.ToString(Constants.DateFormatWSReceive),
                    budget = Budget,
                    nationality = Nationality,
                    university = University,
                    program = MapPrograms[Program],
                };

                ViewListener.OnLoadingStart();

                Url = $"/profile/basic";
                // Only the result flag of the response is read, and a false result also raises
                // "Check entered data".
                BaseCloudModel basic = JsonConvert.DeserializeObject<BaseCloudModel>(await CloudConnection.PostAsync(this, JsonConvert.SerializeObject(data), Url, URL.Headers, false));
                res = basic.result;
                if (!res)
                {
                    ViewListener.OnFail("Check entered data");
                }
            }
            catch (Exception)
            {
                ViewListener.OnFail("Error has been occurred");
            }
            finally
            {
                ViewListener.OnLoadingFinish();
            }

            return res;
        }
        /// <summary>
        /// Only an empty bio is rejected locally. A false result from the server is returned
        /// without any message.
        /// </summary>
        public async Task<bool> ValidateAndSendStep2(string Bio)
        {
            if (string.IsNullOrEmpty(Bio))
            {
                ViewListener.OnFail("Check entered data");

                return false;
            }
            bool res = false;

            try
            {
                var data = new Dictionary<string, string>()
                {
                    {"bio", Bio}
                };

                ViewListener.OnLoadingStart();

                Url = $"/profile/bio";
                BaseCloudModel basic = JsonConvert.DeserializeObject<BaseCloudModel>(await CloudConnection.PostAsync(this, JsonConvert.SerializeObject(data), Url, URL.Headers, false));
                res = basic.result;
            }
            catch (Exception)
            {
                ViewListener.OnFail("Error has been occurred");
            }
            finally
            {
                ViewListener.OnLoadingFinish();
            }

            return res;
        }

        /// <summary>
        /// Passes only when the Months value that DateTimeSpan.CompareDates reports for the two
        /// dates is at least 1; the same check runs inside ValidateAndSendStep3.
        /// </summary>
        public static bool CheckArrivalAndDepartureDate(DateTime Arrival, DateTime Departure)
        {
            if (DateTimeSpan.CompareDates(Arrival, Departure).Months < 1)
                return false;

            return true;
        }
        /// <summary>
        /// Both dates are sent in Constants.DateFormatWSReceive, under the keys the loader reads
        /// back as desired_date_from and desired_date_to.
        /// </summary>
        public async Task<bool> ValidateAndSendStep3(DateTime Arrival, DateTime Departure)
        {
            if (!CheckArrivalAndDepartureDate(Arrival, Departure))
            {
                ViewListener.OnFail("Check entered data");
                return false;
            }

            bool res = false;

            try
            {
                var data = new Dictionary<string, string>()
                {
                    {"desired_date_from", Arrival.ToString(Constants.DateFormatWSReceive)},
                    {"desired_date_to", Departure.ToString(Constants.DateFormatWSReceive)},
                };

                ViewListener.OnLoadingStart();

                Url = $"/profile/desired_dates";
                BaseCloudModel basic = JsonConvert.DeserializeObject<BaseCloudModel>(await CloudConnection.PostAsync(this, JsonConvert.SerializeObject(data), Url, URL.Headers, false));
                res = basic.result;
                if (!res)
                {
                    ViewListener.OnFail("Check entered data");
                }
            }
            catch (Exception)
            {
                ViewListener.OnFail("Error has been occurred");
            }
            finally
            {
                ViewListener.OnLoadingFinish();
            }

            return res;
        }
        /// <summary>
        /// Both parts are required. The "+" is stripped from the code, so "+34" is sent as "34",
        /// which matches how the loader adds "+" back for display. The number is sent as typed.
        /// </summary>
        public async Task<bool> ValidateAndSendStep4(string PhoneCode, string Phone)
        {
            if (string.IsNullOrEmpty(PhoneCode) || string.IsNullOrEmpty(Phone))
            {
                ViewListener.OnFail("Check entered data");

                return false;
            }
            bool res = false;

            try
            {
                string PhoneCodeParsed = PhoneCode.Replace("+", "");
                var data = new Dictionary<string, string>()
                {
                    {"phone_ccode", PhoneCodeParsed},
                    {"phone", Phone}
                };

                ViewListener.OnLoadingStart();

                Url = $"/profile/phone";
                BaseCloudModel basic = JsonConvert.DeserializeObject<BaseCloudModel>(await CloudConnection.PostAsync(this, JsonConvert.SerializeObject(data), Url, URL.Headers, false));
                res = basic.result;
            }
            catch (Exception)
            {
                ViewListener.OnFail("Error has been occurred");
            }
            finally
            {
                ViewListener.OnLoadingFinish();
            }

            return res;
        }
        /// <summary>
        /// Sends the file string under "pic" with the extension stripped of dots, so ".jpg" becomes
        /// "jpg". There is no local check. On a false result the early return inside the try still
        /// runs the finally block, so OnLoadingFinish fires. On success the new picture URL from
        /// value.pic.url goes to the listener's SaveProfilePhoto.
        /// </summary>
        public async Task<bool> ValidateAndSendStep5(string file, string extension)
        {
            bool res = false;

            try
            {
                string ext = extension.Replace(".", "");
                var data = new Dictionary<string, string>()
                {
                    {"pic", file},
                    {"type", ext}
                };

                ViewListener.OnLoadingStart();

                Url = $"/profile/pic";
                ProfilePostResponsePictures pic = JsonConvert.DeserializeObject<ProfilePostResponsePictures>(await CloudConnection.PostAsync(this, JsonConvert.SerializeObject(data), Url, URL.Headers, false));
                res = pic.result;
                if (!res)
                {
                    ViewListener.OnFail("Check entered data");
                    return false;
                }
                (ViewListener as IViewListenerProfilePhoto).SaveProfilePhoto(pic.value.pic.url);
            }
            catch (Exception)
            {
                ViewListener.OnFail("Error has been occurred");
            }
            finally
            {
                ViewListener.OnLoadingFinish();
            }

            return res;
        }
        /// <summary>
        /// The body has the same shape as in ValidateAndSendStep5 but is posted to /profile/letter.
        /// Only the result flag is used, and the upload shows up as the Letter row after the next
        /// load.
        /// </summary>
        public async Task<bool> ValidateAndSendStep6(string file, string extension)
        {
            bool res = false;

            try
            {
                string ext = extension.Replace(".", "");
                var data = new Dictionary<string, string>()
                {
                    {"pic", file},
                    {"type", ext}
                };

                ViewListener.OnLoadingStart();

                Url = $"/profile/letter";
                ProfilePostResponsePictures letter = JsonConvert.DeserializeObject<ProfilePostResponsePictures>(await CloudConnection.PostAsync(this, JsonConvert.SerializeObject(data), Url, URL.Headers, false));
                res = letter.result;
                if (!res)
                {
                    ViewListener.OnFail("Check entered data");
                }
            }
            catch (Exception)
            {
                ViewListener.OnFail("Error has been occurred");
            }
            finally
            {
                ViewListener.OnLoadingFinish();
            }

            return res;
        }
        /// <summary>
        /// The body has the same shape as in ValidateAndSendStep5 but is posted to
        /// /profile/officialid. A successful upload turns the ID row to "Uploaded correctly" on the
        /// next load.
        /// </summary>
        public async Task<bool> ValidateAndSendStep7(string file, string extension)
        {
            bool res = false;

            try
            {
                string ext = extension.Replace(".", "");
                var data = new Dictionary<string, string>()
                {
                    {"pic", file},
                    {"type", ext}
                };

                ViewListener.OnLoadingStart();

                Url = $"/profile/officialid";
                ProfilePostResponsePictures officialid = JsonConvert.DeserializeObject<ProfilePostResponsePictures>(await CloudConnection.PostAsync(this, JsonConvert.SerializeObject(data), Url, URL.Headers, false));
                res = officialid.result;
                if (!res)
                {
                    ViewListener.OnFail("Check entered data");
                }
            }
            catch (Exception)
            {
                ViewListener.OnFail("Error has been occurred");
            }
            finally
            {
                ViewListener.OnLoadingFinish();
            }

            return res;
        }
        /// <summary>
        /// Serializes the ProfileStep8 object as given, with no local check. Only the result flag
        /// of the response is read.
        /// </summary>
        public async Task<bool> ValidateAndSendStep8(ProfileStep8 data)
        {
            bool res = false;

            try
            {
                ViewListener.OnLoadingStart();

                Url = $"/profile/proof";
                ProfilePostResponsePicturesStep8 proof = JsonConvert.DeserializeObject<ProfilePostResponsePicturesStep8>(await CloudConnection.PostAsync(this, JsonConvert.SerializeObject(data), Url, URL.Headers, false));
                res = proof.result;
                if (!res)
                {
                    ViewListener.OnFail("Check entered data");
                }
            }
            catch (Exception)
            {
                ViewListener.OnFail("Error has been occurred");
            }
            finally
            {
                ViewListener.OnLoadingFinish();
            }

            return res;
        }

        /// <summary>
        /// Exactly two references are sent, and every field of both must be non-empty. A false
        /// result from the server is returned without any message.
        /// </summary>
        public async Task<bool> ValidateAndSendStep9(ReferencesInfo firstReference, ReferencesInfo secondReference)
        {
            if (string.IsNullOrEmpty(firstReference.FullName) || string.IsNullOrEmpty(firstReference.Phone)
                || string.IsNullOrEmpty(firstReference.PhoneCode) || string.IsNullOrEmpty(firstReference.Relationship)
                || string.IsNullOrEmpty(secondReference.FullName) || string.IsNullOrEmpty(secondReference.Phone)
                || string.IsNullOrEmpty(secondReference.PhoneCode) || string.IsNullOrEmpty(secondReference.Relationship))
            {
                ViewListener.OnFail("Check entered data");
                return false;
            }
            bool res = false;

            try
            {
                // The body becomes {"references":[{...},{...}]}. Each phone code has its "+"
                // stripped, and each relationship label is mapped to its server code through the
                // indexer, so an unknown label throws and is reported as a generic error.
                var data = new List<Dictionary<string, string>>()
                {
                    new Dictionary<string, string>()
                        {
                            {"phone_ccode", firstReference.PhoneCode.Replace("+", "")},
                            {"phone", firstReference.Phone},
                            {"type", MapRelationship[firstReference.Relationship] },
                            {"full_name", firstReference.FullName},
                        },
                    new Dictionary<string, string>()
                        {
                            {"phone_ccode", secondReference.PhoneCode.Replace("+", "")},
                            {"phone", secondReference.Phone},
                            {"type", MapRelationship[secondReference.Relationship] },
                            {"full_name", secondReference.FullName},
                        },
                };
                var dataPost = new Dictionary<string, List<Dictionary<string, string>>>
                {
                    { "references", data },
                };
                ViewListener.OnLoadingStart();

                Url = $"/profile/references";
                BaseCloudModel references = JsonConvert.DeserializeObject<BaseCloudModel>(await CloudConnection.PostAsync(this, JsonConvert.SerializeObject(dataPost), Url, URL.Headers, false));
                res = references.result;
            }
            catch (Exception)
            {
                ViewListener.OnFail("Error has been occurred");
            }
            finally
            {
                ViewListener.OnLoadingFinish();
            }

            return res;
        }

        /// <summary>
        /// The password must be longer than 8 characters, so "12345678" is rejected and nine
        /// characters are the minimum. It must also equal the confirmation exactly, which is a
        /// case-sensitive comparison. A false result from the server is returned without any
        /// message.
        /// </summary>
        public async Task<bool> ValidateAndSendChangePassword(string Password, string ConfirmPassword)
        {
            if (Password.Length <= 8 || Password != ConfirmPassword)
            {
                ViewListener.OnFail("Check entered data");

                return false;
            }
            bool res = false;

            try
            {
                var data = new Dictionary<string, string>()
                {
                    {"password", Password}
                };

                ViewListener.OnLoadingStart();

                Url = $"/profile/password";
                BaseCloudModel basic = JsonConvert.DeserializeObject<BaseCloudModel>(await CloudConnection.PostAsync(this, JsonConvert.SerializeObject(data), Url, URL.Headers, false));
                res = basic.result;
            }
            catch (Exception)
            {
                ViewListener.OnFail("Error has been occurred");
            }
            finally
            {
                ViewListener.OnLoadingFinish();
            }

            return res;
        }
    }
}
