/*
 * A Xamarin.Forms page that shows one evaluation, bound to an EvaluationVM built from the current
 * evaluation id. Each time the page appears, it shows or hides the gallery and legend toolbar
 * items based on stored photos and the view model's completion check. For an evaluation still to
 * be compiled that has no position, it also tries to locate the device and alerts on failure. Both
 * the hardware back button and the custom back action go through GoBackConfirm, which asks for
 * confirmation unless the evaluation is precompiled.
 */
using AmbientiConfinati.Funcs;
using AmbientiConfinati.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AmbientiConfinati.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Evaluation : CoolContentPage
    {
        #region Variable Declarations

        /// <summary>
        /// The view model is both the binding context and the source of the evaluation state that
        /// the appearing and back-navigation logic read.
        /// </summary>
        private readonly EvaluationVM vm;

        #endregion

        #region Contructors

        public Evaluation(bool newEval = false)
        {
            InitializeComponent();

            int idEval = EvalFuncs.GetCurrentEvalId();
            // The id comes from EvalFuncs rather than a constructor argument, and newEval is
            // passed on so GoBackConfirm can later pick between popping to root or popping one
            // page.
            this.BindingContext = vm = new EvaluationVM(idEval, newEval);
            // Gives the view model this page's navigation stack.
            vm.Navigation = this.Navigation;

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    break;
                case Device.Android:
                    // On Android the toolbar back arrow is hidden, so leaving the page goes
                    // through OnBackButtonPressed and the confirmation. iOS keeps its default.
                    NavigationPage.SetHasBackButton(this, false);
                    break;
            }

            // When the base page's override is enabled, its custom back action runs the same
            // confirmation as the hardware button.
            if (EnableBackButtonOverride)
            {
                CustomBackButtonAction = () =>
                {
                    GoBackConfirm();
                };
            }

        }

        #endregion

        #region Events

        protected override void OnAppearing()
        {
            #region Photo Gallery
            // The gallery icon appears only when at least one photo is stored under the
            // evaluation's Guid. The Contains checks stop the icon being added twice on repeated
            // appearances.
            if (App.Database.GetPhotosEval(vm.Eval.Guid).Count > 0)
            {
                if (!this.ToolbarItems.Contains(GalleryIco))
                    this.ToolbarItems.Add(GalleryIco);
            }
            else
            {
                if (this.ToolbarItems.Contains(GalleryIco))
                    this.ToolbarItems.Remove(GalleryIco);
            }
            #endregion

            #region Path Legend
            // The completion check is awaited inside a main-thread dispatch, so OnAppearing
            // returns first and the toolbar changes and alerts happen later on the UI thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await vm.CheckCompletation())
                {
                    if (!this.ToolbarItems.Contains(LegendIco))
                        this.ToolbarItems.Add(LegendIco);
                }
                else
                {
                    if (this.ToolbarItems.Contains(LegendIco))
                        this.ToolbarItems.Remove(LegendIco);
                    
                    #region Localizazione
                    // Localization runs only when Precompilata is 0 and either coordinate is
                    // exactly 0. For example, latitude 45.1 with longitude 0 still triggers a
                    // lookup.
                    if (vm.Eval.Precompilata == 0)
                    {
                        // Costruisco la valutazione solo se è ancora da compilare e se la posizione è nulla.
                        if (vm.Eval.Latitudine == 0 || vm.Eval.Longitudine == 0)
                        {
                            // Results 1 and 0 show nothing. -1 shows a not-found alert, and -2
                            // offers to open settings. Any other value falls through silently.
                            switch (await vm.LocationFunc())
                            {
                                case 1:
                                case 0:
                                    // Nulla
                                    break;
                                case -1:
                                    #region Error
                                    await DisplayAlert(
                                        AmbientiConfinati.Resources.Dizionario.Dictionary.ResourceManager.GetString("LocNotFoundTitle", AmbientiConfinati.Resources.Dizionario.Dictionary.Culture),
                                        AmbientiConfinati.Resources.Dizionario.Dictionary.ResourceManager.GetString("LocNotFound", AmbientiConfinati.Resources.Dizionario.Dictionary.Culture),
                                        AmbientiConfinati.Resources.Dizionario.Dictionary.ResourceManager.GetString("Ok", AmbientiConfinati.Resources.Dizionario.Dictionary.Culture));
                                    #endregion
                                    break;
                                case -2:
                                    #region Error
                                    if (await DisplayAlert(
                                        AmbientiConfinati.Resources.Dizionario.Dictionary.ResourceManager.GetString("Warning", AmbientiConfinati.Resources.Dizionario.Dictionary.Culture),
                                        AmbientiConfinati.Resources.Dizionario.Dictionary.ResourceManager.GetString("ActivateLoc", AmbientiConfinati.Resources.Dizionario.Dictionary.Culture),
                                        AmbientiConfinati.Resources.Dizionario.Dictionary.ResourceManager.GetString("GoSett", AmbientiConfinati.Resources.Dizionario.Dictionary.Culture),
                                        AmbientiConfinati.Resources.Dizionario.Dictionary.ResourceManager.GetString("No", AmbientiConfinati.Resources.Dizionario.Dictionary.Culture)))
                                    {
                                        // App settings open only if the user taps the accept
                                        // button of the alert.
                                        Plugin.Permissions.CrossPermissions.Current.OpenAppSettings();
                                    }

                                    #endregion
                                    break;
                            }
                        }
                    }
                    #endregion
                }
            });
            #endregion
        }

        protected override bool OnBackButtonPressed()
        {
            GoBackConfirm();
            // Returning true consumes the hardware back press, so the page stays until
            // GoBackConfirm pops it.
            return true;
        }

        private void GoBackConfirm()
        {
            // A precompiled evaluation (Precompilata 1) is left without asking, whether or not it
            // is new.
            if (this.vm.Eval.Precompilata == 1)
            {
                // Non fa alcuna differenza se è una nuova valutazione o meno....
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                });
            }
            else
            {
                // The alert texts are resolved from the resource dictionary in its current culture
                // before the dispatch.
                string title = AmbientiConfinati.Resources.Dizionario.Dictionary.ResourceManager.GetString("Warning", AmbientiConfinati.Resources.Dizionario.Dictionary.Culture);
                string content = AmbientiConfinati.Resources.Dizionario.Dictionary.ResourceManager.GetString("GoBackWarn", AmbientiConfinati.Resources.Dizionario.Dictionary.Culture);
                string accept = AmbientiConfinati.Resources.Dizionario.Dictionary.ResourceManager.GetString("Yes", AmbientiConfinati.Resources.Dizionario.Dictionary.Culture);
                string cancel = AmbientiConfinati.Resources.Dizionario.Dictionary.ResourceManager.GetString("No", AmbientiConfinati.Resources.Dizionario.Dictionary.Culture);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert(title, content, accept, cancel))
                    {
                        // If the user confirms, a new evaluation returns to the root page and an
                        // existing one pops a single page. If the user declines, the page stays.
                        if (this.vm.NewEval)
                        {
                            // Se è una nuova valutazione torno alla radice...
                            await Navigation.PopToRootAsync();
                        }
                        else
                        {
                            // Altrimenti torno alla pagina precedente...
                            await Navigation.PopAsync();
                        }
                    }
                });

            }
        }
        #endregion
    }
}
