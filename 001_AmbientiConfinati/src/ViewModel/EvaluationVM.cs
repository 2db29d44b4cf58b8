using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AmbientiConfinati.Data;
using AmbientiConfinati.Funcs;
using AmbientiConfinati.Model;
using AmbientiConfinati.Resources.Dizionario;
using AmbientiConfinati.Views;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace AmbientiConfinati.ViewModel
{
    /// <summary>
    /// The page of one assessment, built in code by Evaluation.Layout.cs: the outcome and the four
    /// categories. Every property name is a binding path of that page; a category's paths carry the
    /// suffix "" for category 0 and "1", "2", "3" for the others.
    /// </summary>
    public class EvaluationVM : AbstractViewModel
    {
        #region Private Fields
        /// <summary>
        /// The number of questions of each category, as CheckAnsws takes it.
        /// </summary>
        private static readonly int[] NDom = { AppConstants.n_dom_a, AppConstants.n_dom_b, AppConstants.n_dom_c, AppConstants.n_dom_d };

        /// <summary>
        /// Per category: all its questions answered, its remedies (GetWarnings) and its critical
        /// items (CheckDanger); filled by Refresh.
        /// </summary>
        private readonly bool[] catDone = new bool[4];
        private readonly string[] catSol = new string[4];
        private readonly string[] catWarn = new string[4];

        /// <summary>
        /// Every category answered and, for an own assessment, an account logged in; set by Refresh.
        /// </summary>
        private bool shown;

        /// <summary>
        /// The bound properties that are not commands, all notified by Refresh; in a category's
        /// names "#" stands for its binding suffix.
        /// </summary>
        private static readonly string[] BoundNames =
        {
            nameof(Title), nameof(SaveImg), nameof(SaveImgVis),
            nameof(EsitoTitle), nameof(EsitoTxt), nameof(EsitoShortTxt), nameof(EsitoColor), nameof(EsitoShortColor),
            nameof(EsitoLegendVis), nameof(EsitoLegendImg), nameof(EsitoStackTitleVis), nameof(EsitoStackVis), nameof(EsitoArrowImg),
            nameof(CatsTitle), nameof(CatStackTitleVis), nameof(CatStackVis), nameof(CatArrowImg)
        };
        private static readonly string[] CatBoundNames =
        {
            "CatImg#", "CatTitle#", "CatCompleted#", "CatCompletedLbl#",
            "Sol#Vis", "CatSolutions#", "CatSolutionsLbl#", "Warn#Vis", "CatWarnings#", "CatWarningsLbl#"
        };
        #endregion

        #region Public Fields
        public ValutazioneM Eval { get; set; }
        public bool NewEval { get; set; }

        public string Title { get; set; }
        #endregion

        #region Toolbar
        public ICommand Tb_OpenLegendCmd { get; set; }
        public ICommand Tb_OpenGalleryCmd { get; set; }
        public ICommand Tb_EditDetailsCmd { get; set; }

        public ImageSource SaveImg { get; set; }
        public bool SaveImgVis { get; set; }
        public ICommand SaveEval { get; set; }
        #endregion

        #region Esito
        public string EsitoTitle { get; set; }
        public string EsitoTxt { get; set; }
        public string EsitoShortTxt { get; set; }
        public Color EsitoColor { get; set; }
        public Color EsitoShortColor { get; set; }
        public bool EsitoLegendVis { get; set; }
        public ImageSource EsitoLegendImg { get; set; }

        public bool EsitoStackTitleVis { get; set; }
        public bool EsitoStackVis { get; set; }
        public ImageSource EsitoArrowImg { get; set; }
        public ICommand ShowHideEsito { get; set; }
        #endregion

        #region Categories
        public string CatsTitle { get; set; }
        public bool CatStackTitleVis { get; set; }
        public bool CatStackVis { get; set; }
        public ImageSource CatArrowImg { get; set; }
        public ICommand ShowHideCat { get; set; }

        /// <summary>
        /// The same icons and labels serve every category; only the completion row changes.
        /// </summary>
        private ImageSource[] catImgs;
        private ImageSource doneImg, notDoneImg, solImg, warnImg;
        #endregion

        #region Category A
        public ImageSource CatImg => catImgs[0];
        public string CatTitle => EvalFuncs.CategoriaFromIntToString(0);
        public ImageSource CatCompleted => catDone[0] ? doneImg : notDoneImg;
        public string CatCompletedLbl => catDone[0] ? Dictionary.CatCompletedTxt : Dictionary.CatNotCompletedTxt;
        public ICommand OpenQuest { get; set; }
        public bool SolVis => catSol[0] != "";
        public ImageSource CatSolutions => solImg;
        public string CatSolutionsLbl => Dictionary.CatSolutionsTxt;
        public ICommand OpenSolutions { get; set; }
        public bool WarnVis => catWarn[0] != "";
        public ImageSource CatWarnings => warnImg;
        public string CatWarningsLbl => Dictionary.CatWarningsTxt;
        public ICommand OpenWarnings { get; set; }
        #endregion

        #region Category B
        public ImageSource CatImg1 => catImgs[1];
        public string CatTitle1 => EvalFuncs.CategoriaFromIntToString(1);
        public ImageSource CatCompleted1 => catDone[1] ? doneImg : notDoneImg;
        public string CatCompletedLbl1 => catDone[1] ? Dictionary.CatCompletedTxt : Dictionary.CatNotCompletedTxt;
        public ICommand OpenQuest1 { get; set; }
        public bool Sol1Vis => catSol[1] != "";
        public ImageSource CatSolutions1 => solImg;
        public string CatSolutionsLbl1 => Dictionary.CatSolutionsTxt;
        public ICommand OpenSolutions1 { get; set; }
        public bool Warn1Vis => catWarn[1] != "";
        public ImageSource CatWarnings1 => warnImg;
        public string CatWarningsLbl1 => Dictionary.CatWarningsTxt;
        public ICommand OpenWarnings1 { get; set; }
        #endregion

        #region Category C
        public ImageSource CatImg2 => catImgs[2];
        public string CatTitle2 => EvalFuncs.CategoriaFromIntToString(2);
        public ImageSource CatCompleted2 => catDone[2] ? doneImg : notDoneImg;
        public string CatCompletedLbl2 => catDone[2] ? Dictionary.CatCompletedTxt : Dictionary.CatNotCompletedTxt;
        public ICommand OpenQuest2 { get; set; }
        public bool Sol2Vis => catSol[2] != "";
        public ImageSource CatSolutions2 => solImg;
        public string CatSolutionsLbl2 => Dictionary.CatSolutionsTxt;
        public ICommand OpenSolutions2 { get; set; }
        public bool Warn2Vis => catWarn[2] != "";
        public ImageSource CatWarnings2 => warnImg;
        public string CatWarningsLbl2 => Dictionary.CatWarningsTxt;
        public ICommand OpenWarnings2 { get; set; }
        #endregion

        #region Category D
        public ImageSource CatImg3 => catImgs[3];
        public string CatTitle3 => EvalFuncs.CategoriaFromIntToString(3);
        public ImageSource CatCompleted3 => catDone[3] ? doneImg : notDoneImg;
        public string CatCompletedLbl3 => catDone[3] ? Dictionary.CatCompletedTxt : Dictionary.CatNotCompletedTxt;
        public ICommand OpenQuest3 { get; set; }
        public bool Sol3Vis => catSol[3] != "";
        public ImageSource CatSolutions3 => solImg;
        public string CatSolutionsLbl3 => Dictionary.CatSolutionsTxt;
        public ICommand OpenSolutions3 { get; set; }
        public bool Warn3Vis => catWarn[3] != "";
        public ImageSource CatWarnings3 => warnImg;
        public string CatWarningsLbl3 => Dictionary.CatWarningsTxt;
        public ICommand OpenWarnings3 { get; set; }
        #endregion

        #region Costructors
        /// <summary>
        /// Loads the assessment and fills the page from its stored answers; both sections start
        /// open.
        /// </summary>
        public EvaluationVM(int idEval, bool newEval)
        {
            Eval = App.Database.GetValutazione(idEval);
            NewEval = newEval;

            EsitoTitle = Dictionary.EsitoTitle;
            CatsTitle = Dictionary.CatsTitle;
            EsitoStackTitleVis = EsitoStackVis = true;
            CatStackTitleVis = CatStackVis = true;
            EsitoArrowImg = ImageSource.FromResource(AppConstants.embeddedIcons + "expanded.png");
            CatArrowImg = ImageSource.FromResource(AppConstants.embeddedIcons + "expanded.png");
            EsitoLegendImg = ImageSource.FromResource(AppConstants.embeddedImages + "EsitoLegend.png");
            SaveImg = ImageSource.FromResource(AppConstants.embeddedIcons + "save.png");

            catImgs = Enumerable.Range(0, 4).Select(i => ImageSource.FromResource(AppConstants.embeddedImages + (i + 1) + ".png")).ToArray();
            doneImg = ImageSource.FromResource(AppConstants.embeddedIcons + "completed.png");
            notDoneImg = ImageSource.FromResource(AppConstants.embeddedIcons + "notcompleted.png");
            solImg = ImageSource.FromResource(AppConstants.embeddedIcons + "solutions.png");
            warnImg = ImageSource.FromResource(AppConstants.embeddedIcons + "warning.png");

            Tb_OpenLegendCmd = new Command(async () => await Navigation.PushPopupAsync(new Popup(EnumPopups.LegendaVal)));
            Tb_OpenGalleryCmd = new Command(async () => await Navigation.PushAsync(new Gallery(Eval.Guid)));
            Tb_EditDetailsCmd = new Command(async () => await Navigation.PushAsync(new EvaluationDetail(Eval.Id)));
            // The confirm step: its view model saves the date, goes home and offers the upload.
            SaveEval = new Command(async () => await Navigation.PushAsync(new EvaluationDetail(Eval.Id, true, NewEval)));
            ShowHideEsito = new Command(ShowHideEsitoFunc);
            ShowHideCat = new Command(ShowHideCatFunc);

            OpenQuest = new Command(async () => await OpenQuestFunc(0));
            OpenQuest1 = new Command(async () => await OpenQuestFunc(1));
            OpenQuest2 = new Command(async () => await OpenQuestFunc(2));
            OpenQuest3 = new Command(async () => await OpenQuestFunc(3));
            OpenSolutions = new Command(async () => await OpenSolutionsFunc(0));
            OpenSolutions1 = new Command(async () => await OpenSolutionsFunc(1));
            OpenSolutions2 = new Command(async () => await OpenSolutionsFunc(2));
            OpenSolutions3 = new Command(async () => await OpenSolutionsFunc(3));
            OpenWarnings = new Command(async () => await OpenWarningsFunc(0));
            OpenWarnings1 = new Command(async () => await OpenWarningsFunc(1));
            OpenWarnings2 = new Command(async () => await OpenWarningsFunc(2));
            OpenWarnings3 = new Command(async () => await OpenWarningsFunc(3));

            Refresh();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Run by the page at each appearance, so it follows the answers given on Question: reloads
        /// the assessment, computes its index (stored unless it is a case study) and refreshes the
        /// page. True when its outcome is shown: every category answered and, for an own assessment,
        /// an account logged in.
        /// </summary>
        public Task<bool> CheckCompletation()
        {
            Eval = App.Database.GetValutazione(Eval.Id);
            Eval.Csri = EvalFuncs.CSRI_Calc(Eval);
            if (Eval.Precompilata == 0)
            {
                App.Database.InsertValutazione(Eval);
            }

            Refresh();
            return Task.FromResult(shown);
        }

        /// <summary>
        /// Stores the device's position on the assessment. 0: nothing to do (a case study, or a
        /// position already stored); -2: location refused or switched off; -1: no position found
        /// (also where Geolocation is not implemented, as on the host); 1: stored.
        /// </summary>
        public async Task<int> LocationFunc()
        {
            if (Eval.Precompilata == 1 || (Eval.Latitudine != 0 && Eval.Longitudine != 0))
            {
                return 0;
            }

            if (await DeviceFuncs.GetPermission(Permission.Location) != PermissionStatus.Granted)
            {
                return -2;
            }

            try
            {
                // The last known position answers at once; a new fix is asked for only without it.
                var location = await Geolocation.GetLastKnownLocationAsync()
                               ?? await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10)));
                if (location == null)
                {
                    return -1;
                }

                Eval.Latitudine = location.Latitude;
                Eval.Longitudine = location.Longitude;
                App.Database.InsertValutazione(Eval);
                return 1;
            }
            catch (FeatureNotEnabledException)
            {
                return -2;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Recomputes the outcome and every category from Eval, then notifies every bound property.
        /// </summary>
        private void Refresh()
        {
            Title = Eval.Titolo;

            for (int i = 0; i < 4; i++)
            {
                catDone[i] = EvalFuncs.CheckAnsws(i, NDom[i], Eval);
                catSol[i] = EvalFuncs.GetWarnings(i, Eval);
                catWarn[i] = EvalFuncs.CheckDanger(i, Eval);
            }
            bool completed = catDone.All(d => d);
            // An own assessment's outcome is withheld until an account is logged in, as GetCSRI_Eval does.
            shown = completed && (Eval.Precompilata != 0 || LoginFuncs.IsLoggedAccount());

            if (shown)
            {
                string color = EvalFuncs.GetCSRI_Color(Eval.Csri);
                EsitoColor = Color.FromHex(color);
                // Black reads on the light green and yellow bands, white on the others.
                EsitoShortColor = color == AppConstants.LowRisk || color == AppConstants.MediumRisk ? Color.Black : Color.White;
                EsitoShortTxt = "CSRI " + Eval.Csri.ToString("0.00");
                EsitoTxt = EvalFuncs.GetCSRI_Eval(Eval);
            }
            else
            {
                EsitoColor = Color.FromHex(AppConstants.Grey600);
                EsitoShortColor = Color.White;
                EsitoShortTxt = "-";
                EsitoTxt = completed ? EvalFuncs.GetCSRI_Eval(Eval) : Dictionary.EsitoIncomplete;
            }
            EsitoLegendVis = shown;
            SaveImgVis = completed && Eval.Precompilata == 0;

            foreach (var name in BoundNames)
            {
                OnPropertyChanged(name);
            }
            foreach (var s in new[] { "", "1", "2", "3" })
            {
                foreach (var name in CatBoundNames)
                {
                    OnPropertyChanged(name.Replace("#", s));
                }
            }
        }

        private void ShowHideEsitoFunc()
        {
            EsitoStackVis = !EsitoStackVis;
            EsitoArrowImg = ImageSource.FromResource(AppConstants.embeddedIcons + (EsitoStackVis ? "expanded.png" : "collapse.png"));
            OnPropertyChanged(nameof(EsitoStackVis));
            OnPropertyChanged(nameof(EsitoArrowImg));
        }

        private void ShowHideCatFunc()
        {
            CatStackVis = !CatStackVis;
            CatArrowImg = ImageSource.FromResource(AppConstants.embeddedIcons + (CatStackVis ? "expanded.png" : "collapse.png"));
            OnPropertyChanged(nameof(CatStackVis));
            OnPropertyChanged(nameof(CatArrowImg));
        }

        private async Task OpenQuestFunc(int cat)
        {
            await Navigation.PushAsync(new Question(Eval.Id, cat));
        }

        private async Task OpenSolutionsFunc(int cat)
        {
            await Navigation.PushPopupAsync(new Popup(EnumPopups.EvalAvvertimenti, Eval, cat));
        }

        private async Task OpenWarningsFunc(int cat)
        {
            await Navigation.PushPopupAsync(new Popup(EnumPopups.EvalWarning, Eval, cat, catWarn[cat]));
        }
        #endregion
    }
}
