/*
 * Shows a photo gallery for the evaluation identified by a guid and passes image browsing and
 * deletion to a GalleryVM, which is also the page's binding context. Both constructors create the
 * view model and then call CommonInit. CommonInit gives the view model the page's navigation,
 * toolbar items and delete button, and removes that button when the stored evaluation is
 * precompiled.
 */
using AmbientiConfinati.Resources.Dizionario;
using AmbientiConfinati.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AmbientiConfinati.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Gallery : ContentPage
    {
        private readonly GalleryVM vm;

        public Gallery(string guid, int questCat)
        {
            InitializeComponent();

            // vm must be assigned before CommonInit runs, because CommonInit uses it.
            BindingContext = vm = new GalleryVM(guid, questCat);

            CommonInit(guid);
        }

        public Gallery(string guid)
        {
            InitializeComponent();

            BindingContext = vm = new GalleryVM(guid);

            CommonInit(guid);
        }

        private void CommonInit(string guid)
        {
            vm.Navigation = Navigation;
            vm.ToolbarItems = ToolbarItems;
            vm.DeletePhoto = DeletePhoto;

            // Only a Precompilata value of exactly 1 hides deletion; any other value keeps the
            // delete button.
            bool isPrecompilata = App.Database.GetValutazioneByGuid(guid).Precompilata == 1;
            
            if (isPrecompilata && ToolbarItems.Contains(DeletePhoto))
            {
                ToolbarItems.Remove(DeletePhoto);
            }
        }

        /// <summary>
        /// A left swipe moves to the next image and a right swipe moves to the previous one.
        /// </summary>
        private void SwipeGestureRecognizer_Left(object sender, SwipedEventArgs e)
        {
            vm.ShowNextImage();
        }

        private void SwipeGestureRecognizer_Right(object sender, SwipedEventArgs e)
        {
            vm.ShowPrevImage();
        }

        private void InfoImg_Clicked(object sender, EventArgs e)
        {
            DisplayAlert(Dictionary.Informations,
                         Dictionary.InfoGestureDesc,
                         Dictionary.Ok);
        }

        private async void DeletePhoto_ClickedAsync(object sender, EventArgs e)
        {
            // This overload returns true only when the user chooses Yes, so the image is deleted
            // only after confirmation.
            if (await DisplayAlert(Dictionary.Warning,
                        Dictionary.DeletePhoto,
                        Dictionary.Yes,
                        Dictionary.No))
            {
                await vm.DeleteImage();
            }
        }
    }
}
