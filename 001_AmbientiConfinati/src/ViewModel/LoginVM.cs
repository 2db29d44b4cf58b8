/*
 * View model for a screen that holds both a login panel and a signup panel. The constructor loads
 * localized texts and, from onlyRegister, either opens straight on signup with a back command or
 * shows login with commands to switch panels or enter demo mode. Login and signup each post an XML
 * request through Web_utils.API_Request, read /seanswer/errvalue from the reply and return it as a
 * string, where "0" means success. A successful login also stores the account and sets the LOGGED
 * setting. The page is expected to call the Lock/Unlock pairs around these async calls, and
 * PopupType, changed on each panel switch, decides which help popup InfoImgCmd opens.
 */
using AmbientiConfinati.Data;
using AmbientiConfinati.Funcs;
using AmbientiConfinati.Messages;
using AmbientiConfinati.Model;
using AmbientiConfinati.Resources.Dizionario;
using AmbientiConfinati.Views;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Plugin.DeviceInfo;
using Rg.Plugins.Popup.Extensions;
using System.Threading.Tasks;
using System.Xml;

namespace AmbientiConfinati.ViewModel
{
    public class LoginVM : AbstractViewModel
    {
        /// <summary>
        /// Chooses the popup InfoImgCmd shows; setInfoLogin and setInfoSignup keep it in step with
        /// the visible panel.
        /// </summary>
        EnumPopups PopupType;

        public string Title { get; set; }
        public ICommand InfoImgCmd { get; set; }

        // page 1 login
        public string LoginMessage { get; set; }
        public string SignUpMessage { get; set; }
        public string DemoMessage { get; set; }
        public string Login { get; set; }
        public ICommand LoginBtnCmd { get; set; }
        public bool LoginNotPressedVis { get; set; }
        public bool LoginPressedVis { get; set; }
        public bool StackLoginVis { get; set; }
        public bool StackSignupVis { get; set; }
        public string GoToSignUp { get; set; }
        public ICommand SignUpVisCmd { get; set; }
        public string GoToDemo { get; set; }
        public ICommand GoToDemoCmd { get; set; }
        public string KeyDevice { get; set; }
        public string Email { get; set; }
        public string Codice { get; set; }

        // page 2 signup
        public string DatiPersonaLbl { get; set; }
        public string NomePersonaPH { get; set; }
        public string NomePersonaTxt { get; set; }
        public string CognomePersonaPH { get; set; }
        public string CognomePersonaTxt { get; set; }
        public string DatiAziendaLbl { get; set; }
        public string RagioneSocialePH { get; set; }
        public string RagioneSocialeTxt { get; set; }
        public string CodiceFiscalePH { get; set; }
        public string CodiceFiscaleTxt { get; set; }
        public string DatiLoginLbl { get; set; }
        public string EmailPH { get; set; }
        public string EmailTxt { get; set; }
        public string PswPH { get; set; }
        public string PswTxt { get; set; }
        public string PivaPH { get; set; }
        public string PivaTxt { get; set; }
        public string CodDittaPH { get; set; }
        public string CodDittaTxt { get; set; }

        public string SignUp { get; set; }
        public ICommand SignupCmd { get; set; }
        public bool SignupNotPressedVis { get; set; }
        public bool SignupPressedVis { get; set; }
        public string GoToLogin { get; set; }
        public ICommand GoToLoginCmd { get; set; }
        public string PrivacyAcceptTxt { get; set; }
        public ICommand GoToPrivacyCmd { get; set; }

        public string LanguageTitle { get; set; }
        public IList<string> LanguageItems { get; set; }

        public LoginVM(bool onlyRegister)
        {
            // In signup-only mode GoToLoginCmd pops the page instead of switching panels, and the
            // login labels, SignUpVisCmd and GoToDemoCmd are left unassigned.
            if (onlyRegister)
            {
                 Title = Dictionary.ResourceManager.GetString("Login", Dictionary.Culture);
                 GoToLogin = Dictionary.ResourceManager.GetString("GoBack", Dictionary.Culture);
                // Replaces the Title just set with the SignUpTitle text and sets PopupType to
                // SignupWarning.
                GoToSignUpFunc();
                GoToLoginCmd = new Command(GoBackFunc);
                StackLoginVis = false;
                StackSignupVis = !StackLoginVis;
            }
            else
            {
                Title = Dictionary.ResourceManager.GetString("Login", Dictionary.Culture);
                Login = Dictionary.ResourceManager.GetString("LoginBtn", Dictionary.Culture);
                LoginMessage = Dictionary.ResourceManager.GetString("LoginMessage", Dictionary.Culture);
                DemoMessage = Dictionary.ResourceManager.GetString("DemoMessage", Dictionary.Culture);
                GoToSignUp = Dictionary.ResourceManager.GetString("GoToSignUp", Dictionary.Culture);
                GoToDemo = Dictionary.ResourceManager.GetString("GoToDemo", Dictionary.Culture);
                GoToLogin = Dictionary.ResourceManager.GetString("GoToLogin", Dictionary.Culture);
                
                // The login panel is shown first, so the info popup starts as login help.
                setInfoLogin();
                SignUpVisCmd = new Command(GoToSignUpFunc);
                GoToDemoCmd = new Command(GoToDemoFunc);
                GoToLoginCmd = new Command(GoToLoginFunc);
                StackLoginVis = true;
                StackSignupVis = !StackLoginVis;
                // The two flags are always opposite: the login button shows while the busy state
                // is hidden, and LockLoginUI/UnlockLoginUI swap them.
                LoginNotPressedVis = true;
                LoginPressedVis = !LoginNotPressedVis;
            }

            SignUpMessage = Dictionary.ResourceManager.GetString("SignUpMessage", Dictionary.Culture);

            DatiPersonaLbl = Dictionary.ResourceManager.GetString("DatiPersonaLbl", Dictionary.Culture);
            NomePersonaPH = Dictionary.ResourceManager.GetString("NomePersonaPH", Dictionary.Culture);
            CognomePersonaPH = Dictionary.ResourceManager.GetString("CognomePersonaPH", Dictionary.Culture);
            CodiceFiscalePH = Dictionary.ResourceManager.GetString("CodiceFiscalePH", Dictionary.Culture);

            DatiAziendaLbl = Dictionary.ResourceManager.GetString("DatiAziendaLbl", Dictionary.Culture);
            RagioneSocialePH = Dictionary.ResourceManager.GetString("RagioneSocialePH", Dictionary.Culture);
            PivaPH = Dictionary.ResourceManager.GetString("PivaPH", Dictionary.Culture);
            CodDittaPH = Dictionary.ResourceManager.GetString("CodDittaPH", Dictionary.Culture);

            DatiLoginLbl = Dictionary.ResourceManager.GetString("DatiLoginLbl", Dictionary.Culture);
            // The trailing " *" marks required fields; email and password are the two that
            // SignupFuncAsync validates before sending.
            EmailPH = Dictionary.ResourceManager.GetString("EmailPH", Dictionary.Culture) + " *";
            PswPH = Dictionary.ResourceManager.GetString("PswPH", Dictionary.Culture) + " *";
            PrivacyAcceptTxt = Dictionary.ResourceManager.GetString("PrivacyAcceptReg", Dictionary.Culture) + " *";

            SignUp = Dictionary.ResourceManager.GetString("SignUpBtn", Dictionary.Culture);

            LanguageTitle = Dictionary.ResourceManager.GetString("LanguageTitle", Dictionary.Culture);
            LanguageItems = new List<string>();
            // Items keep the order of AppConstants.LanguagesToString, so a position chosen in the
            // list matches the same position in that array.
            foreach (var lang in AppConstants.LanguagesToString)
            {
                LanguageItems.Add(Dictionary.ResourceManager.GetString(lang, Dictionary.Culture));
            }
            // Leaves every signup field as an empty string instead of null before any input.
            ResetSignup();


            // The lambda reads PopupType when executed, not at construction, so the popup follows
            // whichever panel is visible at that moment.
            InfoImgCmd = new Command(async() => await InfoImgFuncAsync(PopupType));
            SignupCmd = new Command(async() => await SignupFuncAsync());
            GoToPrivacyCmd = new Command(GoToPrivacyFunc);

            SignupNotPressedVis = true;
            SignupPressedVis = !SignupNotPressedVis;
        }

        async Task InfoImgFuncAsync(EnumPopups type)
        {
            // Pushes the popup onto the Rg.Plugins.Popup stack with animation enabled.
            await Navigation.PushPopupAsync(new Popup(type), true);
        }

        void setInfoLogin()
        {
            PopupType = EnumPopups.LoginHelp;
        }
        void setInfoSignup()
        {
            PopupType = EnumPopups.SignupWarning;
        }

        /// <summary>
        /// Demo mode sets LOGGED to "true" without inserting any account, then broadcasts
        /// UserLogged(true) under an empty message key for whoever subscribes to it.
        /// </summary>
        void GoToDemoFunc()
        {
            // setto loggato a true e vado 
            App.Database.UpdateSetting(new SettingM(AppConstants.DbSettingKeys[Convert.ToInt32(EnumDbSettings.LOGGED)],
                                                                "true"));
            MessagingCenter.Send(new UserLogged(true), "");
        }

        /// <summary>
        /// Auto-properties raise no notifications, so the changed Title and panel flags are
        /// announced explicitly for the bindings to refresh.
        /// </summary>
        void GoToSignUpFunc()
        {
            setInfoSignup();
            Title = Dictionary.ResourceManager.GetString("SignUpTitle", Dictionary.Culture);
            StackLoginVis = false;
            StackSignupVis = !StackLoginVis;
            OnPropertyChanged("Title");
            OnPropertyChanged("StackLoginVis");
            OnPropertyChanged("StackSignupVis");
        }

        /// <summary>
        /// Returns "" when the reply or errvalue is empty, otherwise errvalue itself. Only errvalue
        /// "0" counts as success: the account is stored and LOGGED set. Example: act "lp" with
        /// errvalue "0" copies kdev and capp into KeyDevice and Codice, inserts AccountM(Email,
        /// Codice, KeyDevice, dname, rsoc) and returns "0". With any other act the current
        /// KeyDevice and Codice are stored unchanged.
        /// </summary>
        public async Task<string> LoginFuncAsync(string act = "lp")
        {
            string ritorno = "";
            var temp = await PostLoginAsync(act);
            if (!string.IsNullOrEmpty(temp))
            {
                XmlDocument document = new XmlDocument();
                // Turns off resolution of external resources while the server reply is parsed.
                document.XmlResolver = null;
                document.LoadXml(temp);
                var error = document.SelectSingleNode("/seanswer/errvalue").InnerText;

                if (!string.IsNullOrEmpty(error))
                {
                    ritorno = error;
                    if (error == "0")
                    {
                        // Only the "lp" action reads device key and code from the reply.
                        if (act == "lp")
                        {
                            KeyDevice = document.SelectSingleNode("/seanswer/result/kdev").InnerText;
                            Codice = document.SelectSingleNode("/seanswer/result/capp").InnerText;
                        }
                        var nome =  document.SelectSingleNode("/seanswer/result/dname").InnerText;
                        var rsoc = document.SelectSingleNode("/seanswer/result/rsoc").InnerText;

                        // inserisco l'account e imposto
                        App.Database.InsertAccount(new AccountM(Email, Codice, KeyDevice, nome, rsoc));
                        // The setting key is found by casting the enum value to an index into
                        // DbSettingKeys, so the enum order and that array must stay aligned.
                        App.Database.UpdateSetting(new SettingM(AppConstants.DbSettingKeys[Convert.ToInt32(EnumDbSettings.LOGGED)],
                                                                "true"));
                    }
                }
            }
            return ritorno;
        }
        /// <summary>
        /// Sends Email, Codice, act, KeyDevice and the device id from CrossDeviceInfo, and returns
        /// the raw reply text.
        /// </summary>
        async Task<string> PostLoginAsync(string act)
        {
            return await Web_utils.API_Request(XmlFuncs.Xml_basic(Email, Codice, act, KeyDevice, CrossDeviceInfo.Current.Id));
        }

        /// <summary>
        /// Call before awaiting LoginFuncAsync and pair with UnlockLoginUI afterwards, or the
        /// button stays hidden.
        /// </summary>
        public void LockLoginUI()
        {
            LoginNotPressedVis = false;
            LoginPressedVis = !LoginNotPressedVis;
            OnPropertyChanged("LoginNotPressedVis");
            OnPropertyChanged("LoginPressedVis");
        }

        public void UnlockLoginUI()
        {
            LoginNotPressedVis = true;
            LoginPressedVis = !LoginNotPressedVis;
            OnPropertyChanged("LoginNotPressedVis");
            OnPropertyChanged("LoginPressedVis");
        }

        /// <summary>
        /// Mirror of GoToSignUpFunc: brings back the login panel, its title and the login help
        /// popup.
        /// </summary>
        public void GoToLoginFunc()
        {
            setInfoLogin();
            Title = Dictionary.ResourceManager.GetString("Login", Dictionary.Culture);
            StackLoginVis = true;
            StackSignupVis = !StackLoginVis;
            OnPropertyChanged("Title");
            OnPropertyChanged("StackLoginVis");
            OnPropertyChanged("StackSignupVis");
        }

        /// <summary>
        /// Used only in signup-only mode, where there is no login panel to switch back to.
        /// </summary>
        public void  GoBackFunc()
        {
            Navigation.PopAsync();
        }

        void GoToPrivacyFunc()
        {
            Web_utils.OpenUri(AppConstants.pathPrivacy);
        }

        /// <summary>
        /// Validates locally before any network call: an invalid email returns "2" and is checked
        /// first, an invalid password returns "1". Otherwise it returns the server's errvalue, or
        /// "" when the reply or errvalue is empty. Example: a valid email with a failing password
        /// returns "1" and sends nothing.
        /// </summary>
        public async Task<string> SignupFuncAsync()
        {
            string ritorno = "";
            // controllo regex su campi
            if (Web_utils.ValidateEmail(EmailTxt))
            {
                if(Web_utils.ValidatePsw(PswTxt))
                {
                    // mando la signup
                    var temp = await PostSignupAsync(NomePersonaTxt, CognomePersonaTxt, RagioneSocialeTxt, CodiceFiscaleTxt.ToUpper(), EmailTxt, PswTxt, CodDittaTxt, PivaTxt);
                    if (!string.IsNullOrEmpty(temp))
                    {
                        XmlDocument document = new XmlDocument();
                        document.XmlResolver = null;
                        document.LoadXml(temp);
                        var error = document.SelectSingleNode("/seanswer/errvalue").InnerText;
                        if (!string.IsNullOrEmpty(error))
                        {
                            ritorno = error;
                            // The numeric comparison normalizes the reply: errvalue "00" converts
                            // to 0, so "0" is returned.
                            if (Convert.ToInt32(error) == 0)
                            {
                                // passo success login
                                ritorno = "0";
                            }
                        }
                    }
                }
                else
                {
                    //errrore regex psw
                    ritorno = "1";
                }
            }
            else
            {
                // errore regex mail
                ritorno = "2";
            }
            
            return ritorno;
        }
        /// <summary>
        /// Passes the fields in order to Xml_register together with AppConstants.RegisterAct as the
        /// action.
        /// </summary>
        async Task<string> PostSignupAsync(string nome, string cognome, string ragsoc, string cf, string email
                                        , string psw, string codiceditta, string piva)
        {
            return await Web_utils.API_Request(XmlFuncs.Xml_register(AppConstants.RegisterAct, nome, cognome, ragsoc, cf, email
                                                                    , psw, codiceditta, piva));
        }

        /// <summary>
        /// Same pattern as LockLoginUI, for the signup button around SignupFuncAsync.
        /// </summary>
        public void LockSignupUI()
        {
            SignupNotPressedVis = false;
            SignupPressedVis = !SignupNotPressedVis;
            OnPropertyChanged("SignupNotPressedVis");
            OnPropertyChanged("SignupPressedVis");
        }

        public void UnlockSignupUI()
        {
            SignupNotPressedVis = true;
            SignupPressedVis = !SignupNotPressedVis;
            OnPropertyChanged("SignupNotPressedVis");
            OnPropertyChanged("SignupPressedVis");
        }

        /// <summary>
        /// Clears only the eight entered values and announces each one so the bound entries empty;
        /// placeholders and labels keep their text.
        /// </summary>
        public void ResetSignup()
        {
            NomePersonaTxt = CognomePersonaTxt = RagioneSocialeTxt = CodiceFiscaleTxt = "";
            EmailTxt = PswTxt = CodDittaTxt = PivaTxt = "";
            OnPropertyChanged("NomePersonaTxt");
            OnPropertyChanged("CognomePersonaTxt");
            OnPropertyChanged("RagioneSocialeTxt");
            OnPropertyChanged("CodiceFiscaleTxt");
            OnPropertyChanged("EmailTxt");
            OnPropertyChanged("PswTxt");
            OnPropertyChanged("CodDittaTxt");
            OnPropertyChanged("PivaTxt");
        }
    }

}
