/*
 * Builds the evaluation history list. Records are fetched by search text and the precompiled flag,
 * and non-precompiled ones are then narrowed to a save-date window. Within that loop, records that
 * were never saved and fall outside the window are deleted. Anonymous users see only precompiled
 * evaluations and get no toggle or download commands. Logged-in users can switch between the two
 * lists and open a download popup. Properties change only through explicit OnPropertyChanged
 * calls, and ReloadUI wraps LoadHistories in an IsBusy guard for refreshes.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using AmbientiConfinati.Data;
using AmbientiConfinati.Funcs;
using AmbientiConfinati.Model;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace AmbientiConfinati.ViewModel
{
    public class EvaluationHistoryVM : AbstractViewModel
    {
        #region Public Fields
        public string Title { get; set; }
        public ObservableCollection<ValutazioneM> Histories { get; set; }
        /// <summary>
        /// A plain field, not a property. When true, LoadHistories asks the database for
        /// precompiled evaluations (tp = 1).
        /// </summary>
        public bool TogglePrecompilate;
        public string NoHistoriesTxt { get; set; }
        public bool NoHistoriesVis { get; set; }
        public bool LwHistoriesVis { get; set; }
        public string SearchTitle { get; set; }
        public string SearchBarHistories_Txt { get; set; }
        /* ----FILTERS---- */
        public string Tb_ShowFilterTxt { get; set; }
        /* ----FILTERS---- */
        public ICommand Tb_ShowFilterCmd { get; set; }
        /* ----FILTERS---- */
        public bool SL_Filters { get; set; }
        public string Tb_DwnTxt { get; set; }
        public ICommand Tb_DwnCmd { get; set; }
        /* ----FILTERS---- */
        public string DateFrom { get; set; }
        public string DateTo { get; set; }
        /* ----FILTERS---- */
        public DateTime DataInizioFilter { get; set; }
        public DateTime DataFineFilter { get; set; }
        /* ----FILTERS---- */
        public string TogglePrec_Txt { get; set; }
        /* ----FILTERS---- */
        public ICommand Tb_TogglePrecCmd { get; set; }
        #endregion



        #region Commands

        #endregion



        #region Costructors
        public EvaluationHistoryVM()
        {
            NoHistoriesTxt = Resources.Dizionario.Dictionary.NoHistoriesTxt;
            SearchTitle = Resources.Dizionario.Dictionary.SearchTitle;
            /* ----FILTERS---- */
            Tb_ShowFilterTxt = Resources.Dizionario.Dictionary.Tb_ShowFilterTxt;
            DateFrom = Resources.Dizionario.Dictionary.DateFrom;
            DateTo = Resources.Dizionario.Dictionary.DateTo;
            SearchBarHistories_Txt = "";
            TogglePrec_Txt = Resources.Dizionario.Dictionary.SeePrecompiled;
            Tb_DwnTxt = Resources.Dizionario.Dictionary.Tb_DwnTxt;
            // The window runs from six months before today at midnight to today at 23:59:59.
            // Because LoadHistories compares only the date part of the save time, every evaluation
            // saved today passes the upper bound.
            DataInizioFilter = DateTime.Today.AddMonths(-6);
            DataFineFilter = DateTime.Today.AddDays(1).AddSeconds(-1);
            // When not logged in, Tb_TogglePrecCmd and Tb_DwnCmd stay null, so only the
            // precompiled list is reachable.
            if (!LoginFuncs.IsLoggedAccount())
            {
                TogglePrecompilate = true;
                Title = Resources.Dizionario.Dictionary.HistoryPreco;
            }
            else
            {
                TogglePrecompilate = false;
                Title = Resources.Dizionario.Dictionary.History;
                Tb_TogglePrecCmd = new Command(Tb_TogglePrecFunc);
                Tb_DwnCmd = new Command(async () => await Tb_DwnFuncAsync());
            }
            Tb_ShowFilterCmd = new Command(Tb_ShowFilterFunc);
            SL_Filters = false;
        }

        private async Task Tb_DwnFuncAsync()
        {
            // The download popup opens only when storage permission is granted. Any other status
            // does nothing.
            if(await DeviceFuncs.GetPermission(Plugin.Permissions.Abstractions.Permission.Storage) == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                await Navigation.PushPopupAsync(new Views.Popup(EnumPopups.EvalDwn));
        }

        private void Tb_TogglePrecFunc(object obj)
        {
            // Flips the list mode, updates the title, and reloads the histories so the view
            // matches the new mode.
            TogglePrecompilate = !TogglePrecompilate;
            if (TogglePrecompilate)
                Title = Resources.Dizionario.Dictionary.HistoryPreco;
            else
                Title = Resources.Dizionario.Dictionary.History;
            OnPropertyChanged(nameof(Title));
            LoadHistories();
        }

        private void Tb_ShowFilterFunc(object obj)
        {
            SL_Filters = !SL_Filters;
            OnPropertyChanged(nameof(SL_Filters));
        }

        public void LoadHistories()
        {
            int tp = 0;
            if (TogglePrecompilate)
                tp = 1;
            // Guards against the search bar clearing its text to null before Trim is called.
            if (SearchBarHistories_Txt == null)
                SearchBarHistories_Txt = "";
            var historiesFromDB = App.Database.GetValutazioniFilter(SearchBarHistories_Txt.Trim(), tp);
            // A new collection replaces the old one rather than being updated in place, which is
            // why the property change is raised after the loop.
            Histories = new ObservableCollection<ValutazioneM>();
            foreach (var h in historiesFromDB)
            {
                if (h.Precompilata == 0)
                {
                    // Save times are converted to local time before comparison. Precompiled
                    // records skip the date window entirely.
                    if (h.DataSalvataggio.ToLocalTime().Date >= DataInizioFilter && h.DataSalvataggio.ToLocalTime().Date <= DataFineFilter)
                        Histories.Add(h);
                    else
                    {
                        // This branch only runs for dates outside the window. DateTime.MinValue
                        // marks a record never stamped by a confirm step.
                        if (h.DataSalvataggio == DateTime.MinValue)
                        {
                            // E' una valutazione parziale/fantasma mai salvata (lasciata a metà e mai invviata) da eliminare!
                            EvalFuncs.DeleteEval(h);
                        }
                    }
                }
                else
                    Histories.Add(h);
            }
            OnPropertyChanged(nameof(Histories));
            // Exactly one of the empty-message and list visibility flags is true at any time.
            if (Histories.Count == 0)
            {
                NoHistoriesVis = true;
                LwHistoriesVis = !NoHistoriesVis;
            }
            else
            {
                LwHistoriesVis = true;
                NoHistoriesVis = !LwHistoriesVis;
            }
            OnPropertyChanged(nameof(NoHistoriesVis));
            OnPropertyChanged(nameof(LwHistoriesVis));
        }

        bool isBusy;
        /// <summary>
        /// Raises a change only when the value actually differs.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value)
                    return;
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }
        Command reloadUI;

        public Command ReloadUI
        {
            get
            {
                // Created on first access. The command reports it cannot execute while IsBusy is
                // true.
                return reloadUI ?? (reloadUI = new Command(ExecuteReloadUI, () => !IsBusy));
            }
        }
        void ExecuteReloadUI()
        {
            // LoadHistories runs synchronously. The busy flag and the ChangeCanExecute calls
            // around it disable the command for the duration of the load.
            if (IsBusy)
                return;
            IsBusy = true;
            ReloadUI.ChangeCanExecute();

            LoadHistories();

            IsBusy = false;
            ReloadUI.ChangeCanExecute();
        }
        #endregion
    }
}
