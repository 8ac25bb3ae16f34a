/*
 * Loads, sorts and changes the signed-in user's rental applications through the cloud API, and
 * prices and submits new ones. Each async method sets Url, calls CloudConnection, deserializes the
 * JSON reply with Newtonsoft and reports the outcome through IViewListener, or IViewListenerPrice
 * for pricing, instead of throwing. ExecuteLoadItemsCommand rebuilds Items and ActiveChats and
 * maps server status codes to labels through two parallel lists indexed by ApplicationStatus. It
 * overrides pending statuses from the static CustomItemStatus table, then puts active applications
 * first and marks the first item of each group in FirstForStatus.
 */
using Common;
using Newtonsoft.Json;
using Dorvedor.CloudModels;
using Dorvedor.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Dorvedor
{
    /// <summary>
    /// One application as shown in the list, flattened from the server model in
    /// ExecuteLoadItemsCommand; Status keeps the raw server code and StatusFormatted its display
    /// label.
    /// </summary>
    public class ApplicationItem
    {
        public PropertyItem PropertyInfo;
        public string ApplicationId;
        public bool Stay;
        public string Status;
        public string StatusFormatted;
        public ContractItem Contract;
        public DateTime DateFrom;
        public DateTime DateTo;
        /// <summary>
        /// True when another application is payment_verified and this one is not.
        /// </summary>
        public bool isDisabled;
    }
    /// <summary>
    /// Contract terms of an application: the Sign value, the cosigner flag, and the cost breakdown
    /// copied from the contract's service block.
    /// </summary>
    public class ContractItem
    {
        public string Sign;
        public bool Cosigner;
        public PriceResumeItem Service;
    }
    /// <summary>
    /// A chat open for an application; ApplicationId holds the application's id, so it can be
    /// matched to an ApplicationItem.ApplicationId.
    /// </summary>
    public class ActiveChatItem
    {
        public string ChatId;
        public string ApplicationId;
        public bool NewMessage;
        public DateTime ActivedAt;
    }
    public class ApplicationsViewModel : BaseViewModel
    {
        private IViewListener ViewListener { get; set; }
        private IViewListenerPrice ViewListenerPrice { get; set; }
        /// <summary>
        /// Replaced, not refilled, at the end of ExecuteLoadItemsCommand, so code holding the
        /// previous instance keeps the unsorted list.
        /// </summary>
        public ObservableCollection<ApplicationItem> Items { get; set; }
        public ObservableCollection<ActiveChatItem> ActiveChats { get; set; }

        /// <summary>
        /// Each member's ordinal indexes both StatusMap and StatusMapDescription, so the three must
        /// keep the same order and length; PaymentVerified is 2, which gives "payment_verified" and
        /// "Active".
        /// </summary>
        public enum ApplicationStatus
        {
            Requested,
            PaymentPending,
            PaymentVerified,
            CheckingPayment,
            CancelledByUser,
            CancelledByAceptation,
            CancelledByLandlord,
            Refused,
            RentCancelledByLandlord,
            RentCancelledByTenant
        }

        /// <summary>
        /// Display labels, one per ApplicationStatus; the last six cancellation and refusal codes
        /// all show as "Canceled".
        /// </summary>
        public List<string> StatusMapDescription = new List<string>()
        {
            "Applied",
            "Payment pending",
            "Active",
            "Checking payment",
            "Canceled",
            "Canceled",
            "Canceled",
            "Canceled",
            "Canceled",
            "Canceled"
        };

        /// <summary>
        /// Server status codes in ApplicationStatus order; GetStatus reads it by ordinal and
        /// GetStatusDescription searches it by value.
        /// </summary>
        public List<string> StatusMap = new List<string>()
        {
            "requested",
            "payment_pending",
            "payment_verified",
            "checking_payment",
            "cancelled_by_user",
            "cancelled_by_aceptation",
            "cancelled_by_landlord",
            "refused",
            "rent_cancelled_by_landlord",
            "rent_cancelled_by_tenant"
        };

        /// <summary>
        /// Rebuilt by OrderStatus on every load. It maps the id of the first active application to
        /// "payment_verified" and the id of the first other application to "other_status", so it
        /// holds at most two entries.
        /// </summary>
        public Dictionary<string, string> FirstForStatus = new Dictionary<string, string>()
        {

        };

        public string GetStatus(ApplicationStatus status)
        {
            return StatusMap[(int)status];
        }

        /// <summary>
        /// Finds the code's position in StatusMap and returns the label at that position. An
        /// unknown code gives index -1 and throws ArgumentOutOfRangeException, which the per-item
        /// catch in ExecuteLoadItemsCommand turns into a skipped item.
        /// </summary>
        public string GetStatusDescription(string status)
        {
            return StatusMapDescription[StatusMap.IndexOf(status)];
        }

        /// <summary>
        /// Per-application status overrides keyed by application id. It is public and static, so
        /// every instance shares it. Only applications the server reports as payment_pending use
        /// their entry, and any other status removes it on the next load.
        /// </summary>
        public static Dictionary<string, string> CustomItemStatus = new Dictionary<string, string>();

        /// <summary>
        /// Leaves ViewListenerPrice null, so GetPrice needs the other constructor.
        /// </summary>
        public ApplicationsViewModel(IViewListener viewListener)
        {
            Items = new ObservableCollection<ApplicationItem>();
            ActiveChats = new ObservableCollection<ActiveChatItem>();
            ViewListener = viewListener;
        }

        public ApplicationsViewModel(IViewListener viewListener, IViewListenerPrice viewListenerPrice)
        {
            Items = new ObservableCollection<ApplicationItem>();
            ActiveChats = new ObservableCollection<ActiveChatItem>();
            ViewListener = viewListener;
            ViewListenerPrice = viewListenerPrice;
        }

        /// <summary>
        /// Posts an empty body to the cancel endpoint. A false result and any exception, including
        /// a reply that doesn't deserialize, both end in OnCancelError with the same message.
        /// </summary>
        public async Task CancelApplication(string ApplicationId)
        {
            try
            {
                this.Url = $"/profile/applications/{ApplicationId}/cancel";
                var jsonResp = await CloudConnection.PostAsync(this, "", Url, URL.Headers, false);
                var resp = JsonConvert.DeserializeObject<ServiceSummary>(jsonResp);
                if (resp.result)
                {
                    ViewListener.OnCancelSuccess();
                }
                else
                {
                    ViewListener.OnCancelError("Error canceling application");
                }
            }
            catch (Exception e)
            {
                ViewListener.OnCancelError("Error canceling application");
            }
        }

        public async Task ExecuteLoadItemsCommand()
        {
            try
            {
                this.Url = $"/profile/applications";
                var jsonResp = await CloudConnection.GetAsync(this, this.Url, "", URL.Headers);
                // NullValueHandling.Ignore skips null JSON values, so they don't overwrite the
                // model's default member values.
                var resp = JsonConvert.DeserializeObject<Application>(jsonResp, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
                // Both collections are cleared only after the request and deserialization succeed,
                // so a request that throws leaves the previous contents in place.
                ActiveChats.Clear();
                Items.Clear();
                // The first payment_verified application, if any; its presence decides isDisabled
                // for all the others. For example, statuses [requested, payment_verified, refused]
                // disable the first and the third.
                var applicationPaymentVerified = resp.value.applications.Where(x => x.status == GetStatus(ApplicationStatus.PaymentVerified)).FirstOrDefault();
                foreach (var apply in resp.value.applications)
                {
                    // Each application is converted inside its own try, so one with a missing
                    // field or an unknown status is dropped silently and the rest still load.
                    try
                    {
                        bool isDisabled = (applicationPaymentVerified != null && apply.status != GetStatus(ApplicationStatus.PaymentVerified));
                        var property = apply.property;
                        // Copies the top-level landlord onto the deserialized property, so the
                        // property.landlord reads below find it.
                        apply.property.landlord = apply.landlord;
                        var status = apply.status;
                        // Only payment_pending applications take an override from
                        // CustomItemStatus. For example, an entry of "checking_payment" shows that
                        // status and "Checking payment" while the server still says
                        // payment_pending. Once the server reports any other status, the entry is
                        // removed.
                        if (apply.status == GetStatus(ApplicationStatus.PaymentPending))
                        {
                            if (CustomItemStatus.ContainsKey(apply.application_id.oid))
                            {
                                status = CustomItemStatus[apply.application_id.oid];
                            }
                        }
                        else
                        {
                            if (CustomItemStatus.ContainsKey(apply.application_id.oid))
                            {
                                CustomItemStatus.Remove(apply.application_id.oid);
                            }
                        }
                        // Dates go through DatetimeHelper.NumberLongDateToDateTime. The
                        // coordinates array holds longitude at index 0 and latitude at index 1,
                        // and a null landlord birthdate gives a null LandlordBirthdate instead of
                        // throwing.
                        Items.Add(new ApplicationItem
                        {
                            ApplicationId = apply.application_id.oid,
                            Stay = apply.stay,
                            Status = status,
                            StatusFormatted = GetStatusDescription(status),
                            DateFrom = DatetimeHelper.NumberLongDateToDateTime(apply.requested_date_from.date.value),
                            DateTo = DatetimeHelper.NumberLongDateToDateTime(apply.requested_date_to.date.value),
                            Contract = new ContractItem
                            {
                                Cosigner = apply.contract.cosigner,
                                Service = new PriceResumeItem
                                {
                                    Deposit = apply.contract.service.security_deposit,
                                    Monthly = apply.contract.service.property,
                                    ServiceFee = apply.contract.service.service_fee,
                                    Total = apply.contract.service.total
                                },
                                Sign = apply.contract.sign
                            },
                            PropertyInfo = new PropertyItem
                            {
                                ID = property._id.oid,
                                Bedrooms = property.qty_rooms,
                                Baths = property.qty_baths,
                                Budget = property.price,
                                Type = property.type,
                                LivingSpace = property.size,
                                Location = new PropertyItem.PropertyLocation
                                {
                                    Latitude = property.address.location.coordinates[1],
                                    Longitude = property.address.location.coordinates[0]
                                },
                                LandlordPic = property.landlord.pic,
                                Address = property.address.line1 + ", " + property.address.city,
                                LandlordName = property.landlord.name,
                                LandlordSurname = property.landlord.surname,
                                LandlordBio = property.landlord.bio,
                                LandlordBirthdate = property.landlord.birthdate == null ? (DateTime?)null : DatetimeHelper.NumberLongDateToDateTime(property.landlord.birthdate.date.value)
                            },
                            isDisabled = isDisabled
                        });
                    }
                    catch (Exception e)
                    {

                    }
                }
                // Chats are converted the same way, each in its own try, so a malformed chat is
                // skipped without notice.
                foreach (var chat in resp.value.active_chats)
                {

                    try
                    {
                        ActiveChats.Add(new ActiveChatItem
                        {
                            ActivedAt = DatetimeHelper.NumberLongDateToDateTime(chat.actived_at.date.value),
                            ChatId = chat.chat_id.oid,
                            NewMessage = chat.new_message,
                            ApplicationId = chat.application_id.oid
                        });
                    }
                    catch (Exception e)
                    {
                    }
                }
                // Moves payment_verified items to the front by inserting each at index 0, which
                // reverses their relative order; other items keep theirs. For example, [A
                // requested, B verified, C verified] becomes [C, B, A].
                List<ApplicationItem> list = new List<ApplicationItem>();
                foreach (var item in Items)
                {
                    if (item.Status == GetStatus(ApplicationStatus.PaymentVerified))
                    {
                        list.Insert(0, item);
                    }
                    else
                    {
                        list.Add(item);
                    }
                }
                // Cleared first because OrderStatus only adds the first item of each group it has
                // not yet seen.
                FirstForStatus.Clear();
                OrderStatus(list);
                // Assigns a new collection rather than refilling the old one, so callers must read
                // Items again after the await to see the sorted order.
                Items = new ObservableCollection<ApplicationItem>(list);
            }
            catch(Exception e)
            {
                // Any failure of the request, the parse or the loops outside the per-item catches
                // ends here with one generic message.
                ViewListener.OnFail("Can't load applications");
            }
            
        }

        /// <summary>
        /// Walks the sorted list and records in FirstForStatus the first active item and the first
        /// item of any other status. For example, [A verified, B verified, C requested, D refused]
        /// yields {A: "payment_verified", C: "other_status"}.
        /// </summary>
        void OrderStatus(List<ApplicationItem> lst)
        {
            string StatusActive = GetStatus(ApplicationStatus.PaymentVerified);
            foreach (ApplicationItem item in lst)
            {
                if(item.Status == StatusActive)
                {
                    if (!FirstForStatus.ContainsValue(StatusActive))
                    {
                        // Matters only for a repeated application id: the value is overwritten
                        // instead of letting Dictionary.Add throw.
                        if (FirstForStatus.ContainsKey(item.ApplicationId))
                        {
                            FirstForStatus[item.ApplicationId] = StatusActive;
                        }
                        else
                        {
                            FirstForStatus.Add(item.ApplicationId, StatusActive);
                        }
                    }
                    
                }
                else
                {
                    if (!FirstForStatus.ContainsValue("other_status"))
                    {
                        if (FirstForStatus.ContainsKey(item.ApplicationId))
                        {
                            FirstForStatus[item.ApplicationId] = "other_status";
                        }
                        else
                        {
                            FirstForStatus.Add(item.ApplicationId, "other_status");
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Asks the service_resume endpoint for the cost of the given property and dates, sending
        /// only those three fields of data, and passes the breakdown to ViewListenerPrice.
        /// </summary>
        public async Task GetPrice(SendApplyItem data)
        {
            try
            {
                Dictionary<string, string> applyItem = new Dictionary<string, string>
                {
                    { "property_id", data.property_id },
                    { "requested_date_from", data.requested_date_from },
                    { "requested_date_to", data.requested_date_to },
                };
                this.Url = $"/service_resume";
                var jsonResp = await CloudConnection.PostAsync(this, JsonConvert.SerializeObject(applyItem), Url, URL.Headers, false);

                var resp = JsonConvert.DeserializeObject<ServiceSummary>(jsonResp);
                if (resp.result)
                {
                    ViewListenerPrice.OnPriceSuccess(new PriceResumeItem
                    {
                        Deposit = resp.value.service_cost.security_deposit,
                        Total = resp.value.service_cost.total,
                        ServiceFee = resp.value.service_cost.service_fee,
                        Monthly = resp.value.service_cost.property
                    });
                }
                else
                {
                    ViewListenerPrice.OnPriceFail("Error getting price");
                }
            }
            catch(Exception e)
            {
                ViewListenerPrice.OnPriceFail("Error getting price");
            }
        }

        /// <summary>
        /// Serializes the whole SendApplyItem, so its public field names are the JSON keys. A false
        /// result with error code "application_008" goes to OnIncompleteProfile with the server's
        /// message, and other failures go to OnApplyFail. When an exception is thrown, OnApplyFail
        /// gets "Error".
        /// </summary>
        public async Task SendApply(SendApplyItem info)
        {
            try
            {
                this.Url = $"/properties/{info.property_id}/apply";
                var jsonResp = await CloudConnection.PostAsync(this, JsonConvert.SerializeObject(info), Url, URL.Headers, false);

                var resp = JsonConvert.DeserializeObject<Application>(jsonResp);
                if (resp.result)
                {
                        ViewListener.OnApplySuccess(resp.value.reapplyed);
                }
                else
                {
                    if(resp.error_code == "application_008")
                    {
                        ViewListener.OnIncompleteProfile(resp.error_message);
                    }
                    else
                    {
                        ViewListener.OnApplyFail(resp.error_message);
                    }
                }

            }
            catch (Exception e)
            {
                ViewListener.OnApplyFail("Error");
            }

        }

        /// <summary>
        /// Returns true only on a positive result. Every failure both reports through OnFail and
        /// returns false, with a different message when an exception was thrown.
        /// </summary>
        public async Task<bool> SendStay(string applicationId)
        {
            try
            {
                this.Url = $"/profile/applications/{applicationId}/confirm";
                var jsonResp = await CloudConnection.PostAsync(this, "", Url, URL.Headers, false);

                var resp = JsonConvert.DeserializeObject<BaseCloudModel>(jsonResp);
                if (resp.result)
                {
                    return true;
                }
                else
                {
                    ViewListener.OnFail($"We could not process stay confirm");
                }

            }
            catch (Exception e)
            {
                ViewListener.OnFail($"We could not process stay confirm, try again later");
            }
            return false;
        }

        /// <summary>
        /// Posts the token under the "card_id" key, with the application id and amount as strings.
        /// It returns true only on a positive result; otherwise it reports through OnFail and
        /// returns false.
        /// </summary>
        public async Task<bool> SendStripeToken(string token,string applicationId, string amount)
        {
            try
            {
                Dictionary<string, string> applyItem = new Dictionary<string, string>
                {
                    { "application_id", applicationId },
                    { "card_id", token },
                    { "amount",amount }
                };
                this.Url = $"/payments/done";
                var jsonResp = await CloudConnection.PostAsync(this, JsonConvert.SerializeObject(applyItem), Url, URL.Headers, false);

                var resp = JsonConvert.DeserializeObject<BaseCloudModel>(jsonResp);
                if (resp.result)
                {
                    return true;
                }
                else
                {
                    ViewListener.OnFail($"We could not process your payment");
                }

            }
            catch (Exception e)
            {
                ViewListener.OnFail($"We could not process your payment, try again later");
            }
            return false;
        }

        /// <summary>
        /// Runs all four checks without stopping, so the last failing check sets the message: an
        /// empty holder and a two-digit CCV give "Incorrect CCV". Status is true only when no check
        /// failed. The three length checks need non-null strings, and expDate must be exactly five
        /// characters long.
        /// </summary>
        public BaseError CheckInfoCard(string cardHolder, string cardNumber, string ccv, string expDate)
        {
            BaseError data = new BaseError();
            data.Message = "";
            data.Status = false;
            if (string.IsNullOrEmpty(cardHolder)) { data.Message = "Cardholder is empty"; }
            if (cardNumber.Length < 16) { data.Message = "Incorrect card number"; }
            if (ccv.Length < 3) { data.Message = "Incorrect CCV"; }
            if (expDate.Length != 5) { data.Message = "Incorrect expiration date"; }

            if (string.IsNullOrEmpty(data.Message)) { data.Status = true; }
            return data;
        }


        /// <summary>
        /// Request body for SendApply and input for GetPrice; the dates travel as strings in
        /// whatever format the caller sets.
        /// </summary>
        public class SendApplyItem
        {
            public string property_id;
            public string pic;
            public string pic_type;
            public string requested_date_from;
            public string requested_date_to;
            public bool cosigner;
        }
        /// <summary>
        /// Callbacks through which the load, cancel, apply, stay and payment methods report
        /// failures, since they don't throw to the caller.
        /// </summary>
        public interface IViewListener
        {
            void OnIncompleteProfile(string message);
            void OnApplyFail(string message);
            void OnApplySuccess(bool reapplyed);
            void OnInformSuccess();
            void OnInformError(string message);
            void OnCancelError(string message);
            void OnCancelSuccess();
            void OnFail(string message);
        }
        /// <summary>
        /// Pricing callbacks, used only by GetPrice.
        /// </summary>
        public interface IViewListenerPrice
        {
            void OnPriceFail(string message);
            void OnPriceSuccess(PriceResumeItem price);
        }
    }
}
