using AmbientiConfinati.Data;
using AmbientiConfinati.Funcs;
using AmbientiConfinati.Model;
using AmbientiConfinati.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;

namespace AmbientiConfinati
{
    public partial class App : Application
    {
        /// <summary>
        /// Created on first access of Database, so the first caller opens the file under local
        /// application data and later callers share it.
        /// </summary>
        private static ManageDB database;
        public static ManageDB Database
        {
            get
            {
                if (database == null)
                {
                    database = new ManageDB(Path.Combine(File_utils.GetLocalApplicationData(), AppConstants.dbName));
                }
                return database;
            }
        }

        public static bool ShowInitialAlert { get; set; }

        /// <summary>
        /// Set by a language change until its reload has sent its sign-in message.
        /// </summary>
        private bool reloading;

        public App ()
        {
            // On Android the window shrinks when the soft keyboard opens instead of panning, so
            // inputs near the bottom stay reachable.
            Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            InitializeComponent();

            ShowInitialAlert = true;

            // Rebuilds the UI from LoadingPage with the newly stored language; the initial alert
            // stays suppressed through the reload's sign-in message, as this is not a fresh start.
            MessagingCenter.Subscribe<Messages.LanguageChanged>(this, "", message =>
            {
                if (message.Changed)
                {
                    ShowInitialAlert = false;
                    reloading = true;
                    // Only the resource dictionary culture is switched here; the thread default
                    // culture keeps its startup value.
                    AmbientiConfinati.Resources.Dizionario.Dictionary.Culture = new CultureInfo(Database.GetSettingValue(AppConstants.DbSettingKeys[Convert.ToInt32(EnumDbSettings.LANG)]));

                    NavigationPage navigationPage = new NavigationPage(new LoadingPage())
                    {
                        BarBackgroundColor = Color.FromHex(AppConstants.PrimaryColor),
                        BarTextColor = Color.White
                    };

                    MainPage = navigationPage;
                }
            });


            // Any sign-in change but the one ending a language reload re-arms the initial alert,
            // and each replaces the whole navigation stack, so back cannot return across the switch.
            MessagingCenter.Subscribe<Messages.UserLogged>(this, "", message =>
            {
                if (!reloading)
                    ShowInitialAlert = true;
                reloading = false;
                if (message.Logged)
                {
                    NavigationPage navigationPage = new NavigationPage(new MainPage())
                    {
                        BarBackgroundColor = Color.FromHex(AppConstants.PrimaryColor),
                        BarTextColor = Color.White
                    };
                    MainPage = navigationPage;
                }
                else
                {
                    NavigationPage navigationPage = new NavigationPage(new Login(false))
                    {
                        BarBackgroundColor = Color.FromHex(AppConstants.PrimaryColor),
                        BarTextColor = Color.White
                    };

                    MainPage = navigationPage;
                }
            });
            
            // Opens the store and sets the culture before LoadingPage is built.
            InitApp();

            NavigationPage navigationPage1 = new NavigationPage(new LoadingPage())
            {
                BarBackgroundColor = Color.FromHex(AppConstants.PrimaryColor),
                BarTextColor = Color.White
            };

            MainPage = navigationPage1;
        }

        private void InitApp()
        {
            Database.InitDB();

            var lang = Database.GetSettingValue(AppConstants.DbSettingKeys[Convert.ToInt32(EnumDbSettings.LANG)]);

            // Missing or empty setting: only exactly "it-IT" selects Languages[1]; every other
            // device culture, including "it-CH", gets Languages[0].
            if (string.IsNullOrEmpty(lang))
            {
                if(CultureInfo.CurrentUICulture.ToString() == "it-IT")
                    Database.UpdateSetting(new SettingM(AppConstants.DbSettingKeys[Convert.ToInt32(EnumDbSettings.LANG)], AppConstants.Languages[1]));
                else
                    Database.UpdateSetting(new SettingM(AppConstants.DbSettingKeys[Convert.ToInt32(EnumDbSettings.LANG)], AppConstants.Languages[0]));


                // Read back so lang holds exactly what was stored.
                lang = Database.GetSettingValue(AppConstants.DbSettingKeys[Convert.ToInt32(EnumDbSettings.LANG)]);
            }

            // A stored value that is not a valid culture name throws CultureNotFoundException
            // here.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(lang);
            AmbientiConfinati.Resources.Dizionario.Dictionary.Culture = new CultureInfo(lang);
        }

        protected override void OnStart ()
        {
            // Handle when your app starts
        }

        /// <summary>
        /// Leaving the app clears the flag so the initial alert is not shown again.
        /// </summary>
        protected override void OnSleep ()
        {
            // Handle when your app sleeps

            ShowInitialAlert = false;
        }

        protected override void OnResume ()
        {
            // Handle when your app resumes
        }
    }
}
