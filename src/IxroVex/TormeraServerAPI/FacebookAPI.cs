/*
 * Links the signed-in account to a Facebook login or removes that link. updateAccount posts the
 * access token together with a force flag. It then turns the reply or the error into an
 * UpdateAccountResponse, which carries a result type and the account names the server returned.
 */
using System.Collections.Generic;
using System.Net;

namespace IxroVex.TormeraServerAPI
{
    /// <summary>
    /// Connects the current account with a Facebook login (user/facebook/*). Server error numbers:
    /// 6 = the Facebook id belongs to another account, 15 = its e-mail is used by another account.
    /// </summary>
    public class FacebookAPI : TormeraServerBaseAPI
    {
        public enum UpdateAccountResponseType
        {
            Success,
            TokenExpired,
            InvalidToken,
            FbUidAssignedToExistingAccount,
            FbEmailUsedInExistingAccount,
            UnexpectedError
        }

        public class UpdateAccountResponse
        {
            /// <summary>
            /// Starts as UnexpectedError. It stays that way for a failure that is not a
            /// WebException, and for a WebException whose error number matches none of the cases
            /// below.
            /// </summary>
            public UpdateAccountResponseType type = UpdateAccountResponseType.UnexpectedError;
            public string tormeraUsername;
            public string password;
            public string fbUsername;
        }

        private FacebookAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
        {
        }

        protected override object ProcessJSON(string jsonString)
        {
            return fastJSON.JSON.Instance.Parse(jsonString);
        }

        public static UpdateAccountResponse updateAccount(string fbAccessToken, bool forceRemapExistingAccount)
        {
            // "force" carries the caller's forceRemapExistingAccount value. The server can then
            // move a Facebook id that is already assigned to another account.
            var param = new Dictionary<string, object> { { "accessToken", fbAccessToken }, { "force", forceRemapExistingAccount } };
            var api = new FacebookAPI(POST(string.Empty, "user/facebook/update", param, false));
            api.Request();
            var result = new UpdateAccountResponse();
            var data = api.Response as Dictionary<string, object>;
            // Success requires both no error and a reply that parses as a JSON object. An
            // error-free reply that is not a dictionary stays UnexpectedError.
            if (api.Error == null && data != null)
            {
                result.type = UpdateAccountResponseType.Success;
            }
            else if (api.Error != null && api.Error.Exception is WebException)
            {
                // An unauthorized status is checked before the error numbers. For example, status
                // 401 with error 16 gives TokenExpired, and 401 with any other number gives
                // InvalidToken.
                if (api.Error.HttpStatusCode == HttpStatusCode.Unauthorized)
                    result.type = api.Error.ErrorNumber == 16 ? UpdateAccountResponseType.TokenExpired : UpdateAccountResponseType.InvalidToken;
                else if (api.Error.ErrorNumber == 6)
                    result.type = UpdateAccountResponseType.FbUidAssignedToExistingAccount;
                else if (api.Error.ErrorNumber == 15)
                    result.type = UpdateAccountResponseType.FbEmailUsedInExistingAccount;
                // On a collision this holds the name of the other account that already uses this
                // Facebook id or e-mail.
                result.tormeraUsername = api.Error.CollisionAccountUsername;
            }
            if (data != null)
            {
                // When a reply dictionary exists, these values replace the username set above. A
                // key that is missing, or a value that is not a string, gives null.
                result.tormeraUsername = data.ContainsKey("username") ? data["username"] as string : null;
                result.password = data.ContainsKey("password") ? data["password"] as string : null;
                result.fbUsername = data.ContainsKey("fbname") ? data["fbname"] as string : null;
            }
            return result;
        }

        public static bool disconnectAccount()
        {
            var api = new FacebookAPI(POST(string.Empty, "user/facebook/disconnect", null, false));
            api.Request();
            return api.Error == null;
        }
    }
}
