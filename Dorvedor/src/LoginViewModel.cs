/*
 * Signs a user in with credentials or as a guest by posting to the login endpoint, and reports the
 * outcome to IViewListener. OnLoginClick validates input, awaits LoginUser and dispatches the
 * Login reply. LoginUser never returns null, so the caller can read result directly.
 */
using Common;
using Newtonsoft.Json;
using Dorvedor.CloudModels;
using Dorvedor.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dorvedor
{
    public class LoginViewModel : BaseViewModel
    {

        private IViewListener viewListener;
        public string User;
        public string Password;
        public BaseTokenViewModel TokenViewModel { set => this._tokenViewModel = value; }
        private BaseTokenViewModel _tokenViewModel;

        public LoginViewModel(IViewListener listener)
        {
            viewListener = listener;
            TokenViewModel = new BaseTokenViewModel();
        }

        /// <summary>
        /// This is async void, so callers cannot await it or catch its exceptions. Guest sign-in
        /// skips the empty-field check. A failure with error code "40" produces no callback at all,
        /// and an exception thrown by OnLoginSuccess is reported through OnLoginFail with its
        /// message.
        /// </summary>
        public async void OnLoginClick(bool guest = false)
        {
            if ((string.IsNullOrEmpty(User) || string.IsNullOrEmpty(Password)) && !guest)
            {
                viewListener.OnLoginFail("Incorrect user and/or password");
            }
            else
            {
                Login login = null;
                await Task.Run(async () =>
                {
                    login = await LoginUser(guest);
                });
                if (login.result)
                {
                    try
                    {
                        viewListener.OnLoginSuccess(login.value);
                    }
                    catch (Exception e)
                    {
                        viewListener.OnLoginFail(e.Message);
                    }
                }
                else
                {
                    if (login.error_code != "40")
                    {
                        viewListener.OnLoginFail("Incorrect user and/or password");
                    }
                }
            }
        }

        /// <summary>
        /// The body is {"username", "password"} for a user and {"guest": true} for a guest. A null
        /// deserialization or any exception becomes a Login with result false, so the returned
        /// value is never null.
        /// </summary>
        public async Task<Login> LoginUser(bool guest = false)
        {
            string json = "";
            if (!guest)
            {
                Dictionary<string, string> login = new Dictionary<string, string>
                {
                    { "username", User },
                    { "password", Password }
                };
                json = JsonConvert.SerializeObject(login);
            }
            else
            {
                Dictionary<string, bool> login = new Dictionary<string, bool>
                {
                    { "guest", guest }
                };
                json = JsonConvert.SerializeObject(login);
            }
            Login resp = null;
            try
            {
                await Task.Run(async () =>
                {
                    this.Url = $"/login";
                    var jsonResp = await CloudConnection.PostAsync(this, json, Url, URL.Headers, false);


                    resp = JsonConvert.DeserializeObject<Login>(jsonResp) ?? new Login() { result = false };
                });
            }
            catch (Exception e)
            {
                resp = new Login() { result = false };
            }
            return resp;
        }

        public interface IViewListener
        {
            void OnLoginSuccess(Token token);
            void OnLoginFail(string message);
        }
    }
}
