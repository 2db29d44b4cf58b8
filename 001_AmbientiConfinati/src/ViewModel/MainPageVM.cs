/*
 * View model for the home screen. The constructor checks LoginFuncs.IsLoggedAccount once and shows
 * either the sync button or the demo label with an activate button, then loads localized texts and
 * embedded images. It wires every button to a navigation command. The visibility flags are set
 * only here and raise no change notifications, so they reflect the login state at the time of
 * construction.
 */
using Xamarin.Forms;
using System.Windows.Input;
using AmbientiConfinati.Resources.Dizionario;
using AmbientiConfinati.Views;
using AmbientiConfinati.Data;
using System.Collections.Generic;
using AmbientiConfinati.Model;
using AmbientiConfinati.Funcs;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace AmbientiConfinati.ViewModel
{
    public class MainPageVM : AbstractViewModel
    {

        public string AppName { get; set; }

        public string LblDemo_TxT { get; set; }
        public bool VisLabelDemo { get; set; }
        public bool VisNewEvaluation { get; set; }
        public bool VisArchive { get; set; }
        public bool VisActivateApp { get; set; }
        public bool VisSync { get; set; }
        public bool VisSol { get; set; }


        public string Tb_SettingsTxt { get; set; }
        public ICommand OpenSettingsCmd { get; set; }

        public string BtnNew_TxT { get; set; }
        public ImageSource BtnNew_Img { get; set; }
        public ICommand NewEvaluationCmd { get; set; }

        public string BtnArchive_TxT { get; set; }
        public ImageSource BtnArchive_Img { get; set; }
        public ICommand ArchivioCmd { get; set; }

        public string BtnActivate_TxT { get; set; }
        public ImageSource BtnActivate_Img { get; set; }
        public ICommand ActivateAppCmd { get; set; }

        public string BtnSync_TxT { get; set; }
        public ImageSource BtnSync_Img { get; set; }
        public ICommand SyncCmd { get; set; }

        public string BtnSol_TxT { get; set; }
        public ImageSource BtnSol_Img1 { get; set; }
        public ICommand SolCmd { get; set; }


        public IList<ToolbarItem> ToolbarItems { get; set; }
        public ToolbarItem InfoImg { get; set; }

        public MainPageVM()
        {
            // A logged account gets the sync image; the demo texts and the activate image are left
            // unset.
            if(LoginFuncs.IsLoggedAccount())
            {
                VisLabelDemo = false;
                VisActivateApp = false;
                // Embedded resource ids are built from the AppConstants.embeddedImages prefix plus
                // the file name.
                BtnSync_Img = ImageSource.FromResource(AppConstants.embeddedImages + "sync.png");

            }
            else
            { 
                VisLabelDemo = true;
                VisActivateApp = true;
                BtnActivate_TxT = Dictionary.ResourceManager.GetString("ActivateApp", Dictionary.Culture);
                BtnActivate_Img = ImageSource.FromResource(AppConstants.embeddedImages + "unlock.png");
                LblDemo_TxT = Dictionary.ResourceManager.GetString("DemoVersion", Dictionary.Culture);
            }
            VisNewEvaluation = true;
            VisArchive = true;
            // Sync is the inverse of Activate, so exactly one of the two buttons shows.
            VisSync = !VisActivateApp;
            VisSol = true;
            AppName = AppConstants.AppName;

            BtnNew_TxT = Dictionary.ResourceManager.GetString("NewEvaluation", Dictionary.Culture);
            BtnArchive_TxT = Dictionary.ResourceManager.GetString("ViewArchive", Dictionary.Culture);
            Tb_SettingsTxt = Dictionary.ResourceManager.GetString("Settings", Dictionary.Culture);
            BtnSol_TxT = Dictionary.ResourceManager.GetString("UsefuLinks", Dictionary.Culture);

            
            
            
            BtnNew_Img = ImageSource.FromResource(AppConstants.embeddedImages + "evaluation.png");
            BtnArchive_Img = ImageSource.FromResource(AppConstants.embeddedImages + "archive.png");
            BtnSol_Img1 = ImageSource.FromResource(AppConstants.embeddedImages + "bank.png");


            // Each command wraps its Task method in an async lambda, because Command takes an
            // Action.
            NewEvaluationCmd = new Command(async() => await NewEvaluationFunc());
            ArchivioCmd = new Command(async () => await ArchivioFunc());
            ActivateAppCmd = new Command(async () => await ActivateAppFunc());
            SyncCmd = new Command(async () => await SyncFunc());
            SolCmd = new Command(async () => await SolFuncAsync());
            OpenSettingsCmd = new Command(async () => await OpenSettingsFuncAsync());
        }

        public async Task NewEvaluationFunc()
        {
            await Navigation.PushAsync(new EvaluationDetail());
        }

        public async Task ArchivioFunc()
        {
            await Navigation.PushAsync(new EvaluationHistory());
        }

        /// <summary>
        /// Checks the login state again at tap time, because it may have changed since the
        /// constructor ran; when already logged, the tap does nothing.
        /// </summary>
        public async Task ActivateAppFunc()
        {
            if(!LoginFuncs.IsLoggedAccount())
                await Navigation.PushAsync(new Login(false));
        }

        /// <summary>
        /// Opens LoadingPage modally with the evaluations that are not yet synced. With none, it
        /// only shows a green toast that lasts 3000 ms, which is three seconds.
        /// </summary>
        public async Task SyncFunc()
        {
            // carico la lista delle eval da sincronizzare e navigo
            var list = App.Database.GetNotSyncedEvals();

            // Navigation happens only for a non-empty list, so LoadingPage is never opened with
            // nothing to send.
            if(list.Count > 0)
            {
                await Navigation.PushModalAsync(new LoadingPage(list));
            }
            else
            {
                ToastConfig toastConfig = new ToastConfig(Dictionary.ResourceManager.GetString("NoEvalToSend", Dictionary.Culture));
                toastConfig.SetDuration(3000);
                toastConfig.SetBackgroundColor(Color.Green);
                Dialogs.Toast(toastConfig);
            }
        }

        public async Task SolFuncAsync()
        {
            await Navigation.PushAsync(new LinkUtili(), true);
        }

        /// <summary>
        /// Opens Settings with an animated push, like SolFuncAsync does for LinkUtili.
        /// </summary>
        async Task OpenSettingsFuncAsync()
        {
            await Navigation.PushAsync(new Settings(), true);
        }
    }

}
