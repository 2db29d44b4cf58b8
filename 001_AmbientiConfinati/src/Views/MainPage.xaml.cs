/*
 * Main page code-behind that creates a MainPageVM as its binding context and passes it the page's
 * navigation, toolbar items and info item, dropping that item when an account is logged in. Each
 * time the page appears it refreshes the unsynced-evaluation count and may show a one-time initial
 * popup.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Rg.Plugins.Popup.Extensions;
using System.Linq;
using AmbientiConfinati.Funcs;
using AmbientiConfinati.ViewModel;
using AmbientiConfinati.Resources.Dizionario;
using AmbientiConfinati.Interfaces;

namespace AmbientiConfinati.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        readonly MainPageVM vm;

        public MainPage()
        {
            InitializeComponent();

            BindingContext = vm = new MainPageVM();
            vm.Navigation = Navigation;

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetShadowRadius(0.5);
            vm.ToolbarItems = ToolbarItems;
            // The view model keeps this reference even if the item is removed from the toolbar
            // below.
            vm.InfoImg = InfoImg;

            if (LoginFuncs.IsLoggedAccount() && ToolbarItems.Contains(InfoImg))
                ToolbarItems.Remove(InfoImg);
        }

        protected override void OnAppearing()
        {
            // Recounted on every appearance, so 3 unsynced evaluations show as "3 " followed by
            // the upload text.
            BtnSyncLbl.Text = App.Database.GetNotSyncedEvals().Count+" "+Dictionary.UplData;

            if (App.ShowInitialAlert)
            {
                Navigation.PushPopupAsync(new Popup(Data.EnumPopups.Initial));
                // Cleared after pushing, so later appearances skip the popup; the push is not
                // awaited.
                App.ShowInitialAlert = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await DisplayAlert(Dictionary.ExitApp, Dictionary.ExitAppMex,
                                              Dictionary.Yes, Dictionary.No);

                if (result) DependencyService.Get<IBehaviors>().CloseApp();
            });
       
            // Returning true cancels the default back action, so the app closes only when the user
            // confirms.
            return true;
        }

        void InfoImg_Clicked(object sender, EventArgs e)
        {
            DisplayAlert(Dictionary.Informations,Dictionary.InfoDemoDetails,Dictionary.Ok);
        }
    }
}
