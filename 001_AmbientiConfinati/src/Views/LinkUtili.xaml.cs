/*
 * A XAML-compiled page that loads its markup, then binds it to a new LinkUtiliVM.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AmbientiConfinati.ViewModel;
using Rg.Plugins.Popup.Extensions;

namespace AmbientiConfinati.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkUtili : ContentPage
    {
        public LinkUtili ()
		{
			InitializeComponent ();
            // Assigned after InitializeComponent, once the markup's elements exist to inherit it.
            BindingContext = new LinkUtiliVM();
        }
	}
}
