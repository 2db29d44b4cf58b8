using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

using AmbientiConfinati.Data;

namespace AmbientiConfinati.Funcs
{
    /// <summary>
    /// The calls to the web service and the checks of what the user types before a call.
    /// </summary>
    public class Web_utils
    {
        #region Web service

        /// <summary>
        /// One client for the whole app; the short time-out keeps the start-up check and the login
        /// from waiting long on a service that cannot be reached.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>
        /// Posts the request XML (text/xml, UTF-8) to AppConstants.ApiUrl and returns the reply's
        /// body. A failed call (no server, time-out, a status that is not success) returns "0"
        /// followed by the reason, which the callers read as a failed call, never as XML.
        /// </summary>
        public static async Task<string> API_Request(string xml)
        {
            try
            {
                using (StringContent content = new StringContent(xml, Encoding.UTF8, "text/xml"))
                using (HttpResponseMessage response = await client.PostAsync(AppConstants.ApiUrl, content))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return "0 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                // HttpRequestException when nothing answers, TaskCanceledException on the time-out.
                return "0 " + ex.Message;
            }
        }

        /// <summary>
        /// Opens the address in the device's browser.
        /// </summary>
        public static void OpenUri(string address)
        {
            Device.OpenUri(new Uri(address));
        }

        #endregion

        #region Checks

        // A whole address: dot-separated local parts, then dot-separated domain labels that do
        // not start or end with a hyphen, ending in a top-level domain of two letters or more.
        private static readonly Regex emailRegex = new Regex(
            @"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*@([A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?\.)+[A-Za-z]{2,}$");

        // Only the shape something@something.something, without spaces.
        private static readonly Regex emailSimpleRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        /// True when the text is a whole, well-formed email address (checked before sign-up).
        /// </summary>
        public static bool ValidateEmail(string email)
        {
            return emailRegex.IsMatch(email);
        }

        /// <summary>
        /// True when the text looks like an email address; used while typing to enable the
        /// buttons, so it is looser than ValidateEmail.
        /// </summary>
        public static bool ValidateEmail_Simple(string email)
        {
            return emailSimpleRegex.IsMatch(email);
        }

        /// <summary>
        /// True when the password has at least 8 characters, at least one letter and at least one
        /// digit (the rule the ErrorSignupPsw text states).
        /// </summary>
        public static bool ValidatePsw(string psw)
        {
            return psw.Length >= 8 && psw.Any(char.IsLetter) && psw.Any(char.IsDigit);
        }

        #endregion
    }
}
