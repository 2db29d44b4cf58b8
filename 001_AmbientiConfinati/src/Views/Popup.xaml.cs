/*
 * Popup page bound to a PopupVM built from the constructor arguments; a switch, also flipped by a
 * tap, gates the OK button.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AmbientiConfinati.ViewModel;
using AmbientiConfinati.Model;
using AmbientiConfinati.Data;

using Rg.Plugins.Popup.Pages;

namespace AmbientiConfinati.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Popup : PopupPage
    {
        protected PopupVM vm;

        public Popup(EnumPopups type, ValutazioneM val=null, int solCat = -1, string warnCat = "", string text = "")
        {
            InitializeComponent();

            BindingContext = vm = new PopupVM(type, val, solCat, warnCat, text);

            // Set after construction, so Navigation is not available inside the PopupVM
            // constructor.
            vm.Navigation = Navigation;
        }

        /// <summary>
        /// Consuming the back press keeps the popup open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            //Override su pressione back(keyboard o android): no

            return true;
        }

        private void DiscAccept_Toggled(object sender, ToggledEventArgs e)
        {
            DiscAcceptClick();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Raises Toggled, which in turn flips OkBtn.
            DiscAccept.IsToggled = !DiscAccept.IsToggled;
        }

        private void DiscAcceptClick()
        {
            // Inverts, not copies, the switch state.
            OkBtn.IsEnabled = !OkBtn.IsEnabled;
        }
    }
}
