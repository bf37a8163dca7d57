/*
 * Wraps the user endpoints for getting a captcha challenge and registering a new account.
 * getNewCaptchaChallenge issues a GET and relies on the ProcessJSON override, which for captcha
 * requests fills the captchaResponse field from the parsed JSON instead of returning an object.
 * registerNewUser posts the account fields and turns the outcome into a RegisterResponseType by
 * reading the Error left on the instance after Request.
 */
using IxroVex.TormeraServerAPI;
using System;
using System.Collections.Generic;
using System.Net;
using fastJSON;

namespace IxroVex.TormeraServerAPI
{
    public class UserAPI : TormeraServerBaseAPI
    {
        /// <summary>
        /// Returned on registration
        /// </summary>
        public enum RegisterResponseType
        {
            /// <summary>
            /// Returned whenever Request leaves Error null.
            /// </summary>
            Success,
            UsernameRequired,
            PasswordRequired,
            EmailRequired,
            CaptchaChallengeRequired,
            CaptchaSolutionRequired,
            CaptchaSolutionNotValid,
            UsernameAlreadyExists,
            UsernameNotValid,
            PasswordTooWeak,
            EmailNotValid,
            EmailAlreadyUsed,
            /// <summary>
            /// Given for any error that is not a WebException with status 400, or whose number has
            /// no registration case.
            /// </summary>
            UnknownError
        }

        /// <summary>
        /// Private
        /// </summary>
        private enum UserRequestType
        {
            GetCaptcha,
            RegisterNewUser
        }

        /// <summary>
        /// Captcha challenge + Url
        /// </summary>
        public class GetCaptchaResponse
        {
            public string captcha_challenge = String.Empty;
            public string captcha_url = String.Empty;
        }

        /// <summary>
        /// Set at construction and read by ProcessJSON to decide whether the body is a captcha
        /// reply.
        /// </summary>
        private UserRequestType requestType;
        /// <summary>
        /// Stays null unless a captcha reply holds both keys, so callers of getNewCaptchaChallenge
        /// have to handle null.
        /// </summary>
        private GetCaptchaResponse captchaResponse = null;

        private UserAPI(TormeraServerBaseAPI apiBase, UserRequestType requestType)
            : base(apiBase)
        {
            this.requestType = requestType;
        }

        public static GetCaptchaResponse getNewCaptchaChallenge()
        {
            UserAPI api = new UserAPI(GET(string.Empty, @"user/captcha", null), UserRequestType.GetCaptcha);
            api.Request();
            return api.captchaResponse;
        }

        protected override object ProcessJSON(string jsonString)
        {            
            if (requestType == UserRequestType.GetCaptcha)
            {
                const string captchaChallenge_ParamName = @"captcha_challenge";
                const string captchaUrl_ParamName = @"captcha_url";
                // Parse yields a dictionary only for a JSON object; anything else makes the as
                // cast give null and nothing is stored.
                Dictionary<string, Object> parsedJsonData = fastJSON.JSON.Instance.Parse(jsonString) as Dictionary<string, object>;

                if (parsedJsonData != null
                    && parsedJsonData.ContainsKey(captchaChallenge_ParamName)
                    && parsedJsonData.ContainsKey(captchaUrl_ParamName))
                {
                    captchaResponse = new GetCaptchaResponse();
                    // The as cast turns a non-string value, such as a number, into null instead of
                    // throwing.
                    captchaResponse.captcha_challenge = parsedJsonData[captchaChallenge_ParamName] as string;
                    captchaResponse.captcha_url = parsedJsonData[captchaUrl_ParamName] as string;
                }
            }

            // Returns null for both request types, so Response carries nothing; results travel
            // through captchaResponse or Error instead.
            return null;
        }

        public static RegisterResponseType registerNewUser(string username, string email, string password, string captcha_challenge, string captcha_solution)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters[@"username"] = username;
            parameters[@"email"] = email;
            parameters[@"password"] = password;
            parameters[@"captcha_challenge"] = captcha_challenge;
            parameters[@"captcha_solution"] = captcha_solution;

            UserAPI api = new UserAPI(
                POST(string.Empty, @"user/register", parameters, false),
                UserRequestType.RegisterNewUser);

            api.Request();
            if (api.Error != null)
            {
                // Only a 400 reply carried by a WebException is read as a validation failure;
                // other exceptions or status codes give UnknownError.
                if (api.Error.Exception is WebException && api.Error.HttpStatusCode == HttpStatusCode.BadRequest)
                {
                    // ErrorNumber is compared with the server error enum cast to int; a number
                    // with no matching case falls through to UnknownError.
                    switch (api.Error.ErrorNumber)
                    {
                        case (int)ExceptionToServerMesageConverter.ServerErrorMessage.REGISTER_USERNAME_MISSING: return RegisterResponseType.UsernameRequired;
                        case (int)ExceptionToServerMesageConverter.ServerErrorMessage.REGISTER_PASS_MISSING: return RegisterResponseType.PasswordRequired;
                        case (int)ExceptionToServerMesageConverter.ServerErrorMessage.REGISTER_EMAIL_MISSING: return RegisterResponseType.EmailRequired;
                        case (int)ExceptionToServerMesageConverter.ServerErrorMessage.REGISTER_CAPTCHA_CH_MISSING: return RegisterResponseType.CaptchaChallengeRequired;
                        case (int)ExceptionToServerMesageConverter.ServerErrorMessage.REGISTER_CAPTCHA_SOL_MISSING: return RegisterResponseType.CaptchaSolutionRequired;
                        case (int)ExceptionToServerMesageConverter.ServerErrorMessage.REGISTER_USERNAME_USED: return RegisterResponseType.UsernameAlreadyExists;
                        case (int)ExceptionToServerMesageConverter.ServerErrorMessage.REGISTER_USERNAME_INVALID: return RegisterResponseType.UsernameNotValid;
                        case (int)ExceptionToServerMesageConverter.ServerErrorMessage.REGISTER_PASS_INVALID: return RegisterResponseType.PasswordTooWeak;
                        case (int)ExceptionToServerMesageConverter.ServerErrorMessage.REGISTER_EMAIL_INVALID: return RegisterResponseType.EmailNotValid;
                        case (int)ExceptionToServerMesageConverter.ServerErrorMessage.REGISTER_EMAIL_USED: return RegisterResponseType.EmailAlreadyUsed;
                        case (int)ExceptionToServerMesageConverter.ServerErrorMessage.REGISTER_CAPTCHA_SOL_INVALID: return RegisterResponseType.CaptchaSolutionNotValid;
                    }
                }

                return RegisterResponseType.UnknownError;
            }            
            return RegisterResponseType.Success;
        }
    }
}
