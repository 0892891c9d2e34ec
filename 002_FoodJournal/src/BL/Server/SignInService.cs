using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace FoodJournal.BL.Server
{
    /// <summary>
    /// Sign-in by a PIN that the server e-mails; the signed-in e-mail then comes back with the next sync.
    /// </summary>
    public class SignInService : BLService
    {
        public enum RequestPinInResponse { OK, Error, Unknown }
        public enum ValidatePinInResponse { OK, Invalid, Expired, Unknown }

        /// <summary>
        /// The e-mail and the PIN the user typed on the sign-in pages.
        /// </summary>
        public static string Email { get; set; }
        public static string PinCode { get; set; }

        /// <summary>
        /// Error: the server refused to send a PIN to this e-mail; Unknown: no answer.
        /// </summary>
        public static async Task<RequestPinInResponse> RequestLoginPin()
        {
            var reply = await Call("requestpin", "", JsonConvert.SerializeObject(Email));
            return Enum.TryParse(reply, out RequestPinInResponse result) ? result : RequestPinInResponse.Unknown;
        }

        public static async Task<ValidatePinInResponse> ValidateLoginPin()
        {
            var reply = await Call("validatepin", "", JsonConvert.SerializeObject(new { Email, PinCode }));
            return Enum.TryParse(reply, out ValidatePinInResponse result) ? result : ValidatePinInResponse.Unknown;
        }

        public static async Task<bool> LogOut(bool deleteAccount)
        {
            return await Call("logout", $"&DeleteAccount={deleteAccount}", null) == "OK";
        }

        /// <summary>
        /// The server's answer (a JSON string), or null.
        /// </summary>
        static async Task<string> Call(string action, string query, string body)
        {
            var appStats = AppStats;
            string url = $"https://api.foodsync.example/api/signin/{action}/{appStats.AppInstanceID}?ClientSecret={appStats.ClientSecret}{query}";
            var ret = await ServerCall.MakePostRequest(url, body, false, true);
            return ret == null ? null : JsonConvert.DeserializeObject<string>(ret);
        }
    }
}
