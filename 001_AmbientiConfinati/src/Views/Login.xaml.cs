using System;
using System.Collections.Generic;
using AmbientiConfinati.CustomEffects;
using AmbientiConfinati.Data;
using AmbientiConfinati.Funcs;
using AmbientiConfinati.Messages;
using AmbientiConfinati.Model;
using AmbientiConfinati.Resources.Dizionario;
using AmbientiConfinati.ViewModel;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using BarcodeFormat = ZXing.BarcodeFormat;


namespace AmbientiConfinati.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        public Login(bool onlyRegister = false)
        {
            InitializeComponent();
       
            
            

            // se sono da prima installazione mostro la pagina di registrazione
            registerOnly = onlyRegister;
            // The view model is kept in a field so the event handlers below can call it directly,
            // not only through bindings.
            this.BindingContext = vm = new LoginVM(onlyRegister);
            vm.Navigation = this.Navigation;

            // aggiungo il comportamento degli eventi ai campi email/password dell'utente in modo da abilitate/disabilitare il pulsante di login/registrazione
            email.TextChanged += Email_TextChanged;
            Psw.TextChanged += Psw_TextChanged;
            Username.TextChanged += Username_TextChanged;
            Password.TextChanged += Password_TextChanged;
            NomePersona.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence);
            CognomePersona.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence);
            CodiceFiscale.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
            RagioneSociale.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);

            // acquisizione della lingua salvata da parte dell'utente
            var lang = App.Database.GetSettingValue(AppConstants.DbSettingKeys[Convert.ToInt32(EnumDbSettings.LANG)]);
            // FindIndex returns -1 when the saved language is not in AppConstants.Languages, which
            // leaves the picker with no selection. The handler is attached only after this line,
            // so restoring the saved value does not write it back to the database or broadcast a
            // LanguageChanged message.
            LanguagePicker.SelectedIndex = AppConstants.Languages.FindIndex(a => a.Equals(lang));
            LanguagePicker.SelectedIndexChanged += LanguagePicker_SelectedIndexChanged;
        }

        

        private readonly LoginVM vm;
        private bool registerOnly;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // pulisco la password
            Password.Text = "";
            // imposto le verifiche per abilitare/disabilitare il pulsante di login
            EnableSigninBtn();
            // imposto le verifiche per abilitare/disabilitare il pulsante di registrazione
            EnableSignupBtn();
        }

        /**
         * Evento lanciato quando viene premuto il tasto indietro nel dispositivo, viene verificato se siamo in modalità di registrazione
         * e se la pagina non è in sola registrazione, in quel caso chiamo l'evento che torna alla pagina di login e ritorno true in modo
         * da notificare che l'evento è stato gestito, in tutti gli altri casi ritorno false in modo che sia gestita dall'evento stesso
         */
        protected override bool OnBackButtonPressed()
        {
            // The back button returns to the login form only while the signup form is showing and
            // the page was not opened for registration only. In every other case, returning false
            // lets the platform handle the back press normally.
            if (StackSignup.IsVisible && !registerOnly)
            {
                vm.GoToLoginFunc();
            }
            else
            {
                return false;
            }
            // Returning true tells the platform the back press has been handled, so the page stays
            // open.
            return true;
        }

        /**
         * Eventi lanciati ogni qualvolta vengono modificati i campi EntryPassword e EntryUsername
         * in modo da verificare se tutti i campi sono pieni per abilitare/disabilitare il pulsante di login  
         */
        private void Password_TextChanged(object sender, TextChangedEventArgs e)
        {
            EnableSigninBtn();
        }

        private void Username_TextChanged(object sender, TextChangedEventArgs e)
        {
            EnableSigninBtn();
        }

        private void EnableSigninBtn()
        {
            // The button starts disabled and is enabled only when the Username field holds a valid
            // e-mail and the password is at least 5 characters long. An empty or null field keeps
            // it disabled.
            LoginButton.IsEnabled = false;

            //se i campi necessari sono validi abilito il pulsante
            if (!string.IsNullOrEmpty(Username.Text) &&
                !string.IsNullOrEmpty(Password.Text) &&
                Web_utils.ValidateEmail_Simple(Username.Text) &&
                Password.Text.Length > 4)
            {
                LoginButton.IsEnabled = true;
            }
        }

        private void LanguagePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // applico il cambio di lingua e notifico le viewmodel per far cambiare il testio all'interfaccia
            App.Database.UpdateSetting(new SettingM(AppConstants.DbSettingKeys[Convert.ToInt32(EnumDbSettings.LANG)],
                AppConstants.Languages[LanguagePicker.SelectedIndex]));
            // The new language is saved before LanguageChanged is sent, so view models that reread
            // the setting when the message arrives get the new value.
            MessagingCenter.Send(new LanguageChanged(true), string.Empty);
        }

        /**
         * Evento lanciato ogni qualvolta è premuto il pulsante avvio lettura codice qr
         */
        private async void QrReader_Clicked(object sender, EventArgs e)
        {
            //verifica dei permessi di accesso alla videocamere
            if (await DeviceFuncs.GetPermission(Permission.Camera) == PermissionStatus.Granted)
            {
                

                //inizializzazione del dispositivo per la lettura codici qr
                var options = new MobileBarcodeScanningOptions
                {
                    AutoRotate = false,
                    PossibleFormats = new List<BarcodeFormat>() {BarcodeFormat.QR_CODE}
                };
                var scanPage = new ZXingScannerPage(
                        options, null
                    ) {
                        DefaultOverlayTopText = Dictionary.QrReaderTopOv,
                        DefaultOverlayBottomText = Dictionary.QrReaderTopOv,
                        DefaultOverlayShowFlashButton = true,
                        Title = Dictionary.QrReaderTitle
                    }
                    ;
                
                scanPage.IsScanning = true;

                await Navigation.PushAsync(scanPage);
                
                // The handler is attached after PushAsync has completed. When a code is
                // recognised, scanning is switched off first so that one QR code produces a single
                // login attempt instead of a repeated result for every frame.
                scanPage.OnScanResult += (result) =>
                {
                    // fermo la lettura quando ha trovato un simbolo
                    scanPage.IsScanning = false;
                    
                    // OnScanResult is not raised on the UI thread. Navigation, the alerts and the
                    // view-model updates must therefore run through BeginInvokeOnMainThread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            
                            //verifiche da fare con il contenuto del qr
                            var data = result.Text.Split(';');
                         
                            if (data.Length == 3)
                            {
                                
                                vm.KeyDevice = data[0];
                                vm.Email = data[1];
                                vm.Codice = data[2];
                                // A successful QR login does not pop the scanner page. Only the
                                // UserLogged message is sent, and leaving the page is left to
                                // whoever receives that message.
                                var errore = await vm.LoginFuncAsync("a");
                                if (errore == "0")
                                {
                                    MessagingCenter.Send(new UserLogged(true), string.Empty);
                                }
                                else
                                {
                                    await Navigation.PopAsync();
                                    ErrorQrCode();
                                }
                            }
                            else
                            {
                                await Navigation.PopAsync();
                                ErrorQrCode();
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception raised while reading or logging in from the QR code
                            // only closes the scanner. No alert is shown and UnlockLoginUI is not
                            // called.
                            await Navigation.PopAsync();
                        }
                    });
                };
                
            }
            else
            {
                //dialogo che avvisa l'utente sull'impossibilità di accedere alla camera per funzionalità non accettabile e avviso di poter cambiare i permessi del dispositivo
                var permissionError =  Dictionary.PermissionNotGranted;
                var openSetting = Dictionary.OpenAppSettings;
                var yes = Dictionary.Yes;
                var no = Dictionary.No;
                // DisplayAlert returns true when the user picks the first button (Yes), and only
                // then are the device settings for the app opened.
                if (await DisplayAlert(permissionError, openSetting, yes, no))
                {
                    CrossPermissions.Current.OpenAppSettings();
                }
            }
        }
        

        private void ErrorQrCode()
        {
            
            // The login UI is unlocked before the alert, and the alert is not awaited, so the user
            // can retry while it is still showing.
            vm.UnlockLoginUI();
            var warning= Dictionary.Error;
            var erroreMss = Dictionary.ErrorQrCode;
            var ok = Dictionary.Ok;
            DisplayAlert(warning, erroreMss, ok);
        }

        /**
         * Evento lanciato da parte del pulsante di login nella configurazione per un utente vecchio
         */
        private async void LoginButton_ClickedAsync(object sender, EventArgs e)
        {
            
            // blocco la view durante l'invio
            vm.LockLoginUI();

            // If LoginFuncAsync throws, errore stays "" and falls to the default case, so the user
            // still sees the generic login error and the UI is unlocked.
            var errore = "";
            try
            {
                //chiamata al servizio web di invio login
                errore = await vm.LoginFuncAsync("lp");
            }
            catch (Exception)
            {
                // ignored
            }

            //inizializzazione del messaggio di errore in caso di problematiche
            string messaggio = "";
            // Every code other than "0" is a failure, and the value decides which message is
            // shown. Unknown codes display the generic ErrorLogin text.
            switch (errore)
            {
                case "0":
                    MessagingCenter.Send(new UserLogged(true), string.Empty);
                    break;
                case "-1":
                    messaggio = Dictionary.ErrorLoginUser;
                    break;
                case "-2":
                    messaggio = Dictionary.ErrorLoginPass;
                    break;
                case "-3":
                    messaggio = Dictionary.ErrorLoginDis;
                    break;
                case "-4":
                    messaggio = Dictionary.ErrorMalformedXml;
                    break;
                case "-5":
                    messaggio = Dictionary.ErrorDeviceDis;
                    break;
                case "-6":
                    messaggio = Dictionary.ErrorLoginConf;
                    break;

                default:
                    messaggio = Dictionary.ErrorLogin;
                    break;
            }

            //visualizzazione in caso di problemi
            if (errore != "0")
            {
                var warning = Dictionary.Warning;
                var ok = Dictionary.Ok;
                await DisplayAlert(warning, messaggio, ok);
            }
            
            //sblocco la view per permettere di correggere il problema
            vm.UnlockLoginUI();
        }

        /**
         * Eventi lanciati ogni qualvolta vengono modificati i campi EntryPassword e EntryUsername
         * in modo da verificare se tutti i campi sono pieni per abilitare/disabilitare il pulsante di registrazione  
         */
        private void Email_TextChanged(object sender, TextChangedEventArgs e)
        {
            EnableSignupBtn();
        }

        private void Psw_TextChanged(object sender, TextChangedEventArgs e)
        {
            EnableSignupBtn();
        }

        private void PrivacyAccept_Toggled(object sender, ToggledEventArgs e)
        {
            EnableSignupBtn();
        }


        private void EnableSignupBtn()
        {
            // The signup button needs three things: the privacy switch turned on, a valid e-mail,
            // and a password of at least 5 characters. The other registration fields are not
            // checked here.
            SignupButton.IsEnabled = false;

            //se i campi necessari sono stati tutti inizializzati allora abilito il pulsante
            if (!string.IsNullOrEmpty(email.Text) &&
                !string.IsNullOrEmpty(Psw.Text) &&
                PrivacyAccept.IsToggled &&
                Web_utils.ValidateEmail_Simple(email.Text) &&
                Psw.Text.Length > 4)
            {
                SignupButton.IsEnabled = true;
            }
        }
    

         private async void SignupButton_ClickedAsync(object sender, EventArgs e)
        {
            
            
            // blocco la view durante l'invio
            vm.LockSignupUI();

            //invio di registrazione utente al servizio web
            var errore = "";
            // An exception leaves errore as "", which falls to the default case and shows the
            // generic ErrorSignup message.
            try
            {
                errore = await vm.SignupFuncAsync();
            }
            catch (Exception)
            {
                // ignored
            }
            
            //creazione del messaggio
            var warning = Dictionary.WarningLogin;
            // errore is reused to hold the text displayed to the user. The title defaults to
            // WarningLogin, and only codes "0", "1" and "2" replace it.
            switch (errore)
            {
                case "0":
                    // On success, the form is reset and the page switches back to login before the
                    // confirmation alert appears.
                    vm.ResetSignup();
                    vm.GoToLoginFunc();
                    warning = Dictionary.InfoSignUp;
                    errore = Dictionary.SignupDone;
                    break;
                case "1":
                    warning = Dictionary.ErrorPswFormat;
                    errore = Dictionary.ErrorSignupPsw;
                    break;
                case "2":
                    warning = Dictionary.ErrorEmailFormat;
                    errore = Dictionary.ErrorSignupEmail;
                    break;
                // Code "8" keeps the default WarningLogin title and only changes the message.
                case "8":
                    errore = Dictionary.ErrorUserFound;
                    break;
                default:
                    errore = Dictionary.ErrorSignup;
                    break;
            }
            //visualizzazione al utente
            var ok = Dictionary.Ok;
            await DisplayAlert(warning, errore, ok);

            // sblocco la view per permettere di correggere il problema
            vm.UnlockSignupUI();
        }
    }
}
