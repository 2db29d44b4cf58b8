/*
 * Walks the user through an evaluation's questions one category at a time, records "yes" answers
 * and lets them attach camera photos to the current question. The constructor loads the evaluation
 * from the database and builds the QuestionVM as binding context. It then hands the view model the
 * page's navigation, toolbar collection and icon instances. The camera icon is dropped once at
 * construction, while the gallery icon is recomputed on every appearance and after each saved
 * photo. Swipes and the yes button leave question movement to the view model.
 */
using System;

using Xamarin.Forms;
using AmbientiConfinati.Funcs;
using Xamarin.Forms.Xaml;
using Plugin.Permissions.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Text;
using AmbientiConfinati.Resources.Dizionario;
using System.Collections.Generic;
using AmbientiConfinati.ViewModel;
using AmbientiConfinati.Model;

namespace AmbientiConfinati.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Question : ContentPage
    {
        private readonly QuestionVM vm;
        private ValutazioneM eval;
        /// <summary>
        /// Copied from the loaded evaluation so OnAppearing can query photos by evaluation Guid.
        /// </summary>
        private String currentGuid = "";

        public Question(int EvalId, int NumCat)
        {
            InitializeComponent();

            eval = App.Database.GetValutazione(EvalId);

            // The chained assignment makes the field and the binding context the same view model
            // instance.
            this.BindingContext = vm = new QuestionVM(eval, NumCat);
            vm.Navigation = this.Navigation;
            this.currentGuid = eval.Guid;
            // The view model gets references to this page's toolbar collection and icons rather
            // than its own.
            vm.ToolbarItems = this.ToolbarItems;
            vm.GalleryIco = this.GalleryIco;
            vm.CameraIco = this.CameraIco;

            //Check ToolbarItems
            if(eval.Precompilata == 1 || !LoginFuncs.IsLoggedAccount() || !CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                // The camera icon goes away when the evaluation is precompiled (Precompilata ==
                // 1), no account is logged in, or the device cannot take photos. The Contains
                // check avoids removing an item that is already absent.
                if (this.ToolbarItems.Contains(CameraIco))
                    this.ToolbarItems.Remove(CameraIco);
            }
        }

        /// <summary>
        /// Runs on every appearance, including returns from other pages. The gallery icon is shown
        /// only while at least one photo exists for this evaluation and the current category.
        /// </summary>
        protected override void OnAppearing()
        {
            //Check Gallery ToolbarItem
            if (App.Database.GetPhotosCat(currentGuid, vm.currentCat).Count > 0)
            {
                if (!this.ToolbarItems.Contains(GalleryIco))
                    this.ToolbarItems.Add(GalleryIco);
            }
            else
            {
                if (this.ToolbarItems.Contains(GalleryIco))
                    this.ToolbarItems.Remove(GalleryIco);
            }
        }

        /// <summary>
        /// Advances with false, unlike YesBtn_Clicked, which passes true after recording an answer.
        /// </summary>
        private void SwipeGestureRecognizer_Left(object sender, SwipedEventArgs e)
        {
            vm.ShowNextQuestion(false);
        }

        private void SwipeGestureRecognizer_Right(object sender, SwipedEventArgs e)
        {
            vm.ShowPrevQuestion();
        }

        private void InfoImg_Clicked(object sender, EventArgs e)
        {
            var title = Dictionary.ResourceManager.GetString("Informations", Dictionary.Culture);
            var desc = Dictionary.ResourceManager.GetString("InfoGestureDesc", Dictionary.Culture);
            var Ok = Dictionary.ResourceManager.GetString("Ok", Dictionary.Culture);

            // Not awaited: the handler returns while the alert is still shown.
            DisplayAlert(title, desc, Ok);
        }

        /// <summary>
        /// Caps photos at two per category and evaluation. With two already stored, only a warning
        /// appears.
        /// </summary>
        private async void CameraIco_ClickedAsync(object sender, EventArgs e)
        {
            //Check max photos
            if (App.Database.GetPhotosCat(vm.currentGuid, vm.currentCat).Count >= 2)
            {
                var title = Dictionary.ResourceManager.GetString("Warning", Dictionary.Culture);
                var desc = Dictionary.ResourceManager.GetString("MaxPics", Dictionary.Culture);
                var Ok = Dictionary.ResourceManager.GetString("Ok", Dictionary.Culture);

                await DisplayAlert(title, desc, Ok);
            }
            else
            {
                //Request permissions
                PermissionStatus cameraStatus = await DeviceFuncs.GetPermission(Permission.Camera);
                // Both camera and storage must be granted. If either is refused, the user is
                // offered the app settings instead.
                PermissionStatus writeStorageStatus = await DeviceFuncs.GetPermission(Permission.Storage);
                if (cameraStatus == PermissionStatus.Granted && writeStorageStatus == PermissionStatus.Granted)
                {
                    //Check camera
                    if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                    {
                        // One generated .jpg name serves as the capture name and as the copy's
                        // name in local application data, so the database record points at the
                        // copy.
                        string fileName = File_utils.GetUniqueFname(".jpg");
                        StoreCameraMediaOptions options = new StoreCameraMediaOptions()
                        {
                            Name = fileName,
                            PhotoSize = PhotoSize.Small,
                            SaveMetaData = true, //Photo with exif
                            DefaultCamera = CameraDevice.Rear, //Default camera
                            AllowCropping = false, //No cropping
                            CompressionQuality = 50
                        };

                        // A null result means no photo was returned, so nothing is copied, stored
                        // or disposed.
                        MediaFile photo = await CrossMedia.Current.TakePhotoAsync(options);

                        //Check photo
                        if (photo == null) return;

                        //Copy photo
                        File_utils.CopyFile(photo.Path, File_utils.SetFolderPath(File_utils.GetLocalApplicationData(), fileName));

                        // The record links the file name to the current category, question,
                        // evaluation Guid and title.
                        FotoM foto = new FotoM(fileName, vm.currentCat, vm.currentQuestion, vm.currentGuid, vm.currentTitle, 0);
                        App.Database.InsertFoto(foto);

                        //Add Gallery ToolbarItem
                        if (!this.ToolbarItems.Contains(GalleryIco))
                            this.ToolbarItems.Add(GalleryIco);

                        // Reached only after the copy and insert have finished.
                        photo.Dispose();
                    }
                }
                else
                {
                    //Request permissions
                    var title = Dictionary.ResourceManager.GetString("PermissionNotGranted", Dictionary.Culture);
                    var desc = Dictionary.ResourceManager.GetString("OpenAppSettings", Dictionary.Culture);
                    var yes = Dictionary.ResourceManager.GetString("Yes", Dictionary.Culture);
                    var no = Dictionary.ResourceManager.GetString("No", Dictionary.Culture);

                    var choice = await DisplayAlert(title, desc, yes, no);
                    if (choice)
                    {
                        Plugin.Permissions.CrossPermissions.Current.OpenAppSettings();
                    }
                }
            }
        }

        /// <summary>
        /// The answer is stored only for evaluations that are not precompiled, indexed by category
        /// then question, but the page advances either way.
        /// </summary>
        private void YesBtn_Clicked(object sender, EventArgs e)
        {
            //Save answer
            if (vm.Eval.Precompilata == 0) vm.Answ[vm.currentCat][vm.currentQuestion] = 1;

            //Show warning
            ShowAlert();

            // ShowAlert runs before advancing, so it tests the question just answered.
            vm.ShowNextQuestion(true);
        }

        /// <summary>
        /// Warns at exactly two positions: category 1 question 0, and category 2 question 2.
        /// </summary>
        private void ShowAlert()
        {
            //Question set's start or end
            if ((vm.currentCat == 1 && vm.currentQuestion == 0) || (vm.currentCat == 2 && vm.currentQuestion == 2))
            {
                var title = Dictionary.ResourceManager.GetString("Warning", Dictionary.Culture);
                var desc = Dictionary.ResourceManager.GetString("WarnPickUp", Dictionary.Culture);
                var Ok = Dictionary.ResourceManager.GetString("Ok", Dictionary.Culture);

                // Not awaited, so ShowNextQuestion runs while the alert is displayed.
                DisplayAlert(title, desc, Ok);
            }
        }
    }
}
