using System;
using AmbientiConfinati.Data;
using AmbientiConfinati.Model;
using Xamarin.Forms;

namespace AmbientiConfinati.Funcs
{
    public class LoginFuncs
    {
        /// <summary>
        /// True only when an account is stored and LOGGED is "true": demo mode sets LOGGED with no
        /// account, and must still count as not logged.
        /// </summary>
        public static bool IsLoggedAccount()
        {
            return App.Database.GetAccount() != null &&
                   App.Database.GetSettingValue(AppConstants.DbSettingKeys[Convert.ToInt32(EnumDbSettings.LOGGED)]) == "true";
        }

        /// <summary>
        /// Forgets the stored account, sets LOGGED to "false" and tells App, which shows Login.
        /// </summary>
        public static void LogoutAccount()
        {
            App.Database.DeleteAccounts();
            App.Database.UpdateSetting(new SettingM(AppConstants.DbSettingKeys[Convert.ToInt32(EnumDbSettings.LOGGED)], "false"));
            // The empty key is the one App subscribes with.
            MessagingCenter.Send(new Messages.UserLogged(false), "");
        }
    }
}
