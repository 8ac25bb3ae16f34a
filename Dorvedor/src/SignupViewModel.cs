/*
 * Validates signup form input, registers a tenant account at the "/register" endpoint, and reports
 * the outcome to a listener. OnClick checks the fields in order, then awaits RegisterUser on a
 * thread-pool task. RegisterUser serializes the fields to JSON, sends them through CloudConnection
 * and turns a null parse result or any thrown exception into a failed Login. The listener then
 * receives either the returned token or an error message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Dorvedor.CloudModels;
using Newtonsoft.Json;

namespace Dorvedor
{
    public class SignupViewModel : BaseViewModel
    {
        IViewListener viewListener;
        public interface IViewListener
        {
            void OnLoginSuccess(Token token);
            void OnLoginFail(string message);
        }

        /// <summary>
        /// Write-only: the token view model can be replaced from outside but is never read in this
        /// class.
        /// </summary>
        public BaseTokenViewModel TokenViewModel { set { tokenViewModel = value; } }
        BaseTokenViewModel tokenViewModel;
        public SignupViewModel(IViewListener listener)
        {
            viewListener = listener;
            TokenViewModel = new BaseTokenViewModel();
        }

        /// <summary>
        /// Checks run in order and only the first failing one is reported.
        /// </summary>
        public async void OnClick(string Email, string Name, string Surname, string Password)
        {
            if (string.IsNullOrEmpty(Name))
                viewListener.OnLoginFail("Name field is required");
            else if (string.IsNullOrEmpty(Surname))
                viewListener.OnLoginFail("Surname field is required");
            else if (string.IsNullOrEmpty(Email))
                viewListener.OnLoginFail("Incorrect email");
            else if (Password.Length <= 8)
                viewListener.OnLoginFail("Password must contain 9 characters at least");
            else
            {
                Login login = null;
                await Task.Run(async () =>
                {
                    login = await RegisterUser(Email, Name, Surname, Password);
                });
                // login is never null here, because RegisterUser returns a Login on every path.
                if (login.result)
                {
                    // An exception thrown by the success handler is passed back to the listener as
                    // a failure message.
                    try
                    { viewListener.OnLoginSuccess(login.value); }
                    catch (Exception e)
                    { viewListener.OnLoginFail(e.Message); }
                }
                else
                {
                    // Falls back to a generic message when the server gives no error text,
                    // including when the request threw.
                    var message = string.IsNullOrEmpty(login.error_message) ? "check entered data" : login.error_message;
                    viewListener.OnLoginFail(message);
                }
            }
        }

        /// <summary>
        /// Always registers with the tenant type.
        /// </summary>
        public async Task<Login> RegisterUser(string Email,string Name,string Surname,string Password)
        {
            // These keys become the JSON field names; "type" is fixed.
            var param = new Dictionary<string, string> {
                {"email", Email},
                {"name", Name},
                {"surname", Surname },
                {"password", Password },
                {"type", "tenant"}
            };
            var json = JsonConvert.SerializeObject(param);
            Login resp = null;
            try
            {
                await Task.Run(async () =>
                {
                    // Url is set on this view model before the call, and the view model itself is
                    // passed to PostAsync.
                    Url = "/register";
                    var result = await CloudConnection.PostAsync(this, json, Url, URL.Headers);
                    // A body of "null" deserializes to null, so the ?? turns it into a failed
                    // Login.
                    resp = JsonConvert.DeserializeObject<Login>(result) ?? new Login { result = false };
                });
            }
            catch (Exception)
            {
                resp = new Login
                {
                    result = false
                };
            }
            return resp;
        }
    }
}
