/*
 * Builds the localised labels and commands for the settings page in the constructor: the
 * disclaimer links, the settings and language list, the credits and, only for a logged-in account,
 * the account details. The read commands open fixed AppConstants addresses through
 * Web_utils.OpenUri, except the disclaimer, which is shown in the app as a Disclaimer-mode popup.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;
using AmbientiConfinati.Data;
using AmbientiConfinati.Model;
using AmbientiConfinati.Views;
using AmbientiConfinati.Resources.Dizionario;
using System.Threading.Tasks;
using AmbientiConfinati.Funcs;
using Rg.Plugins.Popup.Extensions;

namespace AmbientiConfinati.ViewModel {

    public class SettingsVM : AbstractViewModel {

        public string Title { get; set; }

        #region Disclaimer
        public string DisclaimerTitle { get; set; }
        public string ReadDisc { get; set; }
        public string ReadPrivacy { get; set; }
        public string ReadOSCredits { get; set; }
        public string ReadActivation { get; set; }

        public ICommand ReadDiscCmd { get; set; }
        public ICommand ReadPrivacyCmd { get; set; }
        public ICommand ReadOSCreditsCmd { get; set; }
        public ICommand ReadActivationCmd { get; set; }

        #endregion

        #region Settings
        public string SettingsTitle { get; set; }
        public string LanguageTitle { get; set; }
        #endregion
        
        #region Account
        public string UtenteTxt { get; set; }
        public string Utente { get; set; }
        public string DeviceNameTxt { get; set; }
        public string DeviceName { get; set; }

        public string AccountTitle { get; set; }
        /// <summary>
        /// False unless an account is logged in; in that case the account fields below are left
        /// unset.
        /// </summary>
        public bool AccStackVis { get; set; }

        #endregion

        #region Languages      
        public IList<string> LanguageItems { get; set; }
      
        #endregion

        #region Credits
        public string CreditsTitle { get; set; }
        public string DevelopedBy { get; set; }
        public string DevelopedBy1 { get; set; }
        public string DevelopedByName { get; set; }
        public ICommand OpenDevSiteCmd { get; set; }
        #endregion

        public string Logout { get; set; }

        public SettingsVM()
        {
            Title = Dictionary.Settings;

            #region Disclaimer
            DisclaimerTitle = Dictionary.Disc;
            ReadDisc = Dictionary.ReadDisc;
            ReadPrivacy = Dictionary.ReadPrivacy;
            ReadOSCredits = Dictionary.ReadOSCredits;
            ReadActivation = Dictionary.ReadActivation;
            #endregion

            #region Settings
            SettingsTitle = Dictionary.Config;
            LanguageTitle = Dictionary.LanguageTitle;
            #endregion

            #region Credits
            CreditsTitle = Dictionary.CreditsTitle;
            DevelopedBy = Dictionary.DevelopedBy;
            DevelopedBy1 = Dictionary.DevelopedBy1;
            DevelopedByName = AppConstants.DevelopedByName;
            #endregion

            // One localised name is added per key in AppConstants.LanguagesToString, in the same
            // order, so a list index matches that array. ResourceManager.GetString returns null
            // for a key it cannot find.
            LanguageItems = new List<string>();
            foreach (var item in AppConstants.LanguagesToString)
            {
                LanguageItems.Add(Dictionary.ResourceManager.GetString(item, Dictionary.Culture));
            }
            AccStackVis = false;

            // Only the disclaimer command is asynchronous, because it awaits a popup push rather
            // than opening a URI.
            ReadDiscCmd = new Command(async () => await ReadDiscFuncAsync());
            ReadPrivacyCmd = new Command(ReadPrivacyFunc);
            ReadOSCreditsCmd = new Command(ReadOSCreditsFunc);
            OpenDevSiteCmd = new Command(OpenDevSiteFunc);
            ReadActivationCmd = new Command(ReadActivationFunc);

            //account settings
            if (LoginFuncs.IsLoggedAccount()) {
                var acc = App.Database.GetAccount();
                // RagioneSociale is shown when it is non-empty; otherwise the account Email is
                // shown.
                if (String.IsNullOrEmpty(acc.RagioneSociale))
                {
                    Utente = acc.Email;
                } else
                {
                    Utente = acc.RagioneSociale;
                }
                AccountTitle = Dictionary.Account;
                // The " : " suffix separates each label from the value shown next to it.
                UtenteTxt = Dictionary.UtenteTxt + " : ";
                DeviceNameTxt = Dictionary.DeviceName + " : ";
                DeviceName = acc.NameD;
                Logout = Dictionary.Logout;
                AccStackVis = true;
            } 
        }

        void OpenDevSiteFunc()
        {
            Web_utils.OpenUri(AppConstants.AddressDraridex);
        }
        void ReadActivationFunc()
        {
            Web_utils.OpenUri(AppConstants.pathHelpActivation);
        }
        async Task ReadDiscFuncAsync()
        {         
            // Reuses the popup view model's Disclaimer mode, whose only button closes the popup.
            await Navigation.PushPopupAsync(new Popup(EnumPopups.Disclaimer));           
        }
        void ReadPrivacyFunc()
        {         
            Web_utils.OpenUri(AppConstants.pathPrivacy);
        }
        void ReadOSCreditsFunc()
        {
            Web_utils.OpenUri(AppConstants.pathOSLibraries);
        }
    }
}
