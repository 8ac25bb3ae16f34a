using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Dorvedor.Tests
{
    /// <summary>
    /// The replacement rental server, started once for the tests of the "Server" collection on a port
    /// of their own, so that one started with `dotnet run` can keep 5080.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const string Url = "http://127.0.0.1:5081";
        readonly WebApplication app = Server.RentalServer.Start(Url);

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }

    /// <summary>
    /// One device: the token store the view models call with (as the app's TokenListener) and the
    /// listener of every view model, which records each callback as "Name: argument".
    /// </summary>
    public class Session : iTokenListener, LoginViewModel.IViewListener, SignupViewModel.IViewListener, PropertiesViewModel.IViewListener,
        FavoriteViewModel.IViewListener, ApplicationsViewModel.IViewListener, ApplicationsViewModel.IViewListenerPrice,
        ChatViewModel.IViewListener, ProfileViewModel.IViewListenerProfilePhoto
    {
        public readonly List<string> Events = new List<string>();
        public string Email;
        public FavoriteItem Favorite;
        public PriceResumeItem Price;
        public string PhotoUrl;

        public Session(string url) { URL = url; }

        /// <summary>
        /// Returns the same instance, so a test can attach the session as it constructs the view
        /// model, in one expression.
        /// </summary>
        public T Vm<T>(T vm) where T : BaseViewModel
        {
            vm.TokenListener = this;
            return vm;
        }

        /// <summary>
        /// Decodes the stored access token's payload on every read, so it only makes sense after a
        /// login or SaveTokenData has stored a token.
        /// </summary>
        public JWT User => new BaseTokenViewModel().GetPayloadObject<JWT>(TokenData.access_token);

        /// <summary>
        /// Takes out the first callback recorded whose text starts with prefix, waiting up to 10 s for it.
        /// </summary>
        public async Task<string> Next(string prefix)
        {
            // 500 rounds of a 20 ms delay give the 10 s; when nothing matches by then the result
            // is null.
            for (int i = 0; i < 500; i++)
            {
                lock (Events)
                {
                    // The earliest matching callback wins, and removing it means each recorded
                    // callback satisfies exactly one Next.
                    string found = Events.FirstOrDefault(e => e.StartsWith(prefix));
                    if (found != null)
                    {
                        Events.Remove(found);
                        return found;
                    }
                }
                await Task.Delay(20);
            }
            return null;
        }

        /// <summary>
        /// Add and Next lock the same list, since callbacks may arrive on other threads while a
        /// test is polling.
        /// </summary>
        void Add(string e) { lock (Events) { Events.Add(e); } }

        public bool ValidatingToken { get; set; }
        public string URL { get; }
        public BaseTokenModel TokenData { get; set; } = new BaseTokenModel();

        public void SaveTokenData(BaseTokenModel token)
        {
            // Stamps the token with the local time of saving, in Constants.DateFormatFull, before
            // keeping it.
            token.datetime = DateTime.Now.ToString(Constants.DateFormatFull);
            TokenData = token;
        }

        /// <summary>
        /// The token is saved before the event is recorded, so a test that awaited OnLoginSuccess
        /// already sees it in TokenData.
        /// </summary>
        public void OnLoginSuccess(Token token) { SaveTokenData(token); Add("OnLoginSuccess"); }
        public void OnLoginFail(string message) => Add("OnLoginFail: " + message);
        public void OnSuccess() => Add("OnSuccess");
        public void OnAddFail() => Add("OnAddFail");
        public void OnAddSuccess(FavoriteItem item) { Favorite = item; Add("OnAddSuccess"); }
        public void OnRemoveFail() => Add("OnRemoveFail");
        public void OnRemoveSuccess(FavoriteItem item) => Add("OnRemoveSuccess");
        public void OnFail(string message) => Add("OnFail: " + message);
        public void OnIncompleteProfile(string message) => Add("OnIncompleteProfile: " + message);
        public void OnApplyFail(string message) => Add("OnApplyFail: " + message);
        public void OnApplySuccess(bool reapplyed) => Add("OnApplySuccess: " + reapplyed);
        public void OnInformSuccess() => Add("OnInformSuccess");
        public void OnInformError(string message) => Add("OnInformError: " + message);
        public void OnCancelError(string message) => Add("OnCancelError: " + message);
        public void OnCancelSuccess() => Add("OnCancelSuccess");
        public void OnPriceFail(string message) => Add("OnPriceFail: " + message);
        public void OnPriceSuccess(PriceResumeItem price) { Price = price; Add("OnPriceSuccess"); }
        /// <summary>
        /// Loading callbacks are not recorded, so Next can never wait for them.
        /// </summary>
        public void OnLoadingStart() { }
        public void OnLoadingFinish() { }
        public void SaveProfilePhoto(string url) => PhotoUrl = url;
    }
}
