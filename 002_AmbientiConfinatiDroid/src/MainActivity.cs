using Acr.UserDialogs;
using AmbientiConfinati.Droid.Servizi;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Plugin.Media;
using Plugin.Permissions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AmbientiConfinati.Droid
{
    /// <summary>
    /// The start on a phone: sets up Xamarin.Forms and the plug-ins, registers the platform
    /// services the shared code asks DependencyService for, and loads the shared App.
    /// </summary>
    [Activity(Label = "Ambienti Confinati", MainLauncher = true, Theme = "@style/MainTheme",
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        #region Lifecycle

        /// <summary>
        /// The plug-ins are set up before LoadApplication because App's constructor already
        /// builds pages that use them.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Popups must be set up before Forms.Init.
            Rg.Plugins.Popup.Popup.Init(this);
            // Xamarin.Essentials also gives Plugin.Permissions and Plugin.Media the current activity.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            UserDialogs.Init(this);
            CrossMedia.Current.Initialize();
            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            // PopupVM and MainPage close the app through IBehaviors.
            DependencyService.Register<GeneralBehaviors>();
            DependencyService.Register<FileHandlerDroid>();

            LoadApplication(new App());
        }

        /// <summary>
        /// Hands the answer to a permission request on to every library that may have asked:
        /// Xamarin.Essentials, Plugin.Permissions (DeviceFuncs.GetPermission) and the QR scanner.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Back closes the open popup first; with none open the normal back handling runs.
        /// </summary>
        public override void OnBackPressed()
        {
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }

        #endregion
    }
}
