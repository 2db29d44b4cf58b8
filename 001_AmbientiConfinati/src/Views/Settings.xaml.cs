/*
 * Code-behind for a settings page whose sections collapse and expand. Each tap handler flips one
 * section's visibility and sets its arrow icon to the expanded or collapse image to match. The
 * constructor restores the language picker from the stored LANG setting and only then subscribes
 * to its changes. After that, each new choice is written back to the database and announced with a
 * LanguageChanged message. Logout runs only after a localized confirmation dialog.
 */
using System;
using AmbientiConfinati.Data;
using AmbientiConfinati.Funcs;
using AmbientiConfinati.Messages;
using AmbientiConfinati.Resources.Dizionario;
using AmbientiConfinati.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AmbientiConfinati.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {
        /// <summary>
        /// The same instance serves as the page's BindingContext.
        /// </summary>
        SettingsVM vm;

        public Settings()
        {
            InitializeComponent();

            this.BindingContext = vm = new SettingsVM();
            vm.Navigation = this.Navigation;

            // AccountStack is not touched here, so its starting visibility comes from the XAML,
            // while its arrow starts as expanded below.
            SettingsStack.IsVisible = false;
            CreditsStack.IsVisible = false;
            InformativaStack.IsVisible = false;

            DisclaimerArrow.Source = ImageSource.FromResource(AppConstants.embeddedIcons + "collapse.png");
            SettingsArrow.Source = ImageSource.FromResource(AppConstants.embeddedIcons + "collapse.png");
            CreditsArrow.Source = ImageSource.FromResource(AppConstants.embeddedIcons + "collapse.png");
            AccountArrow.Source = ImageSource.FromResource(AppConstants.embeddedIcons + "expanded.png");

            // If the stored value is not in AppConstants.Languages, FindIndex returns -1 and the
            // picker shows no selection.
            string lang = App.Database.GetSettingValue(AppConstants.DbSettingKeys[Convert.ToInt32(EnumDbSettings.LANG)]);
            LanguagePicker.SelectedIndex = AppConstants.Languages.FindIndex(a => a.Equals(lang));

            // Subscribing after SelectedIndex is set keeps that first assignment from writing the
            // setting back and sending a LanguageChanged message.
            LanguagePicker.SelectedIndexChanged += LanguagePicker_SelectedIndexChanged;
        }

        public void ShowHideCredits(System.Object sender, EventArgs args)
        {
            // The arrow is chosen from the new visibility, so a visible section shows expanded.png
            // and a hidden one collapse.png.
            CreditsStack.IsVisible = !CreditsStack.IsVisible;

            if (CreditsStack.IsVisible)
                CreditsArrow.Source = ImageSource.FromResource(AppConstants.embeddedIcons + "expanded.png");
            else
                CreditsArrow.Source = ImageSource.FromResource(AppConstants.embeddedIcons + "collapse.png");
        }

        public void ShowHideAccount(System.Object sender, EventArgs args)
        {
            AccountStack.IsVisible = !AccountStack.IsVisible;

            if (AccountStack.IsVisible)
                AccountArrow.Source = ImageSource.FromResource(AppConstants.embeddedIcons + "expanded.png");
            else
                AccountArrow.Source = ImageSource.FromResource(AppConstants.embeddedIcons + "collapse.png");
        }

        public void ShowHideSettings(System.Object sender, EventArgs args)
        {
            SettingsStack.IsVisible = !SettingsStack.IsVisible;

            if (SettingsStack.IsVisible)
                SettingsArrow.Source = ImageSource.FromResource(AppConstants.embeddedIcons + "expanded.png");
            else
                SettingsArrow.Source = ImageSource.FromResource(AppConstants.embeddedIcons + "collapse.png");
        }

        public void ShowHideInformativa(System.Object sender, EventArgs args)
        {
            InformativaStack.IsVisible = !InformativaStack.IsVisible;

            if (InformativaStack.IsVisible)
                DisclaimerArrow.Source = ImageSource.FromResource(AppConstants.embeddedIcons + "expanded.png");
            else
                DisclaimerArrow.Source = ImageSource.FromResource(AppConstants.embeddedIcons + "collapse.png");

        }

        void LanguagePicker_SelectedIndexChanged(System.Object sender, EventArgs e)
        {
            // SelectedIndex indexes the same Languages list the constructor searched, and the
            // value is stored under the same LANG key it read.
            App.Database.UpdateSetting(new Model.SettingM(AppConstants.DbSettingKeys[Convert.ToInt32(EnumDbSettings.LANG)], AppConstants.Languages[LanguagePicker.SelectedIndex]));
            // The message is sent with an empty string as its name, so only subscribers registered
            // under that name receive it.
            MessagingCenter.Send(new LanguageChanged(true), "");
        }

        async void Logout_TappedAsync(System.Object sender, EventArgs e)
        {
            var msg = Dictionary.ResourceManager.GetString("LogoutMex", Dictionary.Culture);
            var caption = Dictionary.ResourceManager.GetString("Confirm", Dictionary.Culture);
            var yes = Dictionary.ResourceManager.GetString("Yes", Dictionary.Culture);
            var no = Dictionary.ResourceManager.GetString("No", Dictionary.Culture);
            // DisplayAlert returns true only when the accept button, the localized Yes, is
            // pressed.
            var result = await DisplayAlert(caption, msg, yes, no);
            if (result)
            {
                // Cancelling the dialog leaves the account logged in.
                LoginFuncs.LogoutAccount();
            }
        }
    }
}
