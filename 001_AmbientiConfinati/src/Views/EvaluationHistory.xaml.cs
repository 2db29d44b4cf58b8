/*
 * Lists saved assessments with search, date-range and delete actions, using EvaluationHistoryVM as
 * binding context and data holder. The constructor wires the control events and, when no account
 * is logged in, takes the toggle and download toolbar items away. Each filter change writes the
 * new value into the view model and then calls ReloadHistories, which reloads the list between
 * BeginRefresh and EndRefresh. Picking a row stores its id as the current-assessment setting
 * before opening the Evaluation page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AmbientiConfinati.Data;
using AmbientiConfinati.Funcs;
using AmbientiConfinati.Model;
using AmbientiConfinati.Resources.Dizionario;
using AmbientiConfinati.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AmbientiConfinati.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EvaluationHistory : ContentPage
    {
        private readonly EvaluationHistoryVM vm;
        protected bool ErrorPickDateBegin = false;
        protected bool ErrorPickDateEnd = false;

        public EvaluationHistory()
        {
            InitializeComponent();
            // The same instance is kept in vm so the handlers below can set filter values on what
            // the bindings read.
            BindingContext = vm = new EvaluationHistoryVM();
            vm.Navigation = Navigation;
            listViewHistory.ItemSelected += ListViewHistory_ItemSelected;
            DPBegin.DateSelected += DPBegin_DateSelected;
            DPEnd.DateSelected += DPEnd_DateSelected;
            Tb_ShowFilter.Clicked += Tb_ShowFilter_Clicked;
            TogglePrec.Clicked += TogglePrec_Clicked;
            // The toggle and download items are only removed, never re-added here, so they stay
            // hidden for the life of this page.
            if (!LoginFuncs.IsLoggedAccount())
            {
                if (ToolbarItems.Contains(TogglePrec))
                    ToolbarItems.Remove(TogglePrec);
                if (ToolbarItems.Contains(Tb_Dwn))
                    ToolbarItems.Remove(Tb_Dwn);
            }
        }

        protected override void OnAppearing()
        {
            vm.LoadHistories();
        }

        private void TogglePrec_Clicked(object sender, EventArgs e)
        {
            // The icon name doubles as the toggle state: going from right to left shows the
            // download item, and going back hides it.
            if ((string)TogglePrec.Icon == "Tb_toggle_right")
            {
                TogglePrec.Icon = "Tb_toggle_left";
                if (!ToolbarItems.Contains(Tb_Dwn))
                    ToolbarItems.Add(Tb_Dwn);
            }
            else
            {
                TogglePrec.Icon = "Tb_toggle_right";
                if (ToolbarItems.Contains(Tb_Dwn))
                    ToolbarItems.Remove(Tb_Dwn);
            }
        }

        public async void OnDelete(object sender, EventArgs e)
        {
            var mi = ((MenuItem)sender);
            // CommandParameter carries the assessment id, which is converted to an int to look the
            // record up.
            var eval = App.Database.GetValutazione(Convert.ToInt32(mi.CommandParameter.ToString()));
            // Only records with Precompilata equal to 0 can be deleted, and only after a yes in
            // the confirmation; any other value shows a warning and nothing changes.
            if (eval.Precompilata == 0)
            {
                var deleteMsgTitle = Dictionary.ResourceManager.GetString("DeleteConfirm", Dictionary.Culture);
                var deleteQstn = Dictionary.ResourceManager.GetString("SureDelete", Dictionary.Culture);
                var yesTxt = Dictionary.ResourceManager.GetString("Yes", Dictionary.Culture);
                var noTxt = Dictionary.ResourceManager.GetString("No", Dictionary.Culture);
                // The title is quoted inside the question, e.g. "Titolo" gives: question "Titolo"
                // ?
                if (await DisplayAlert(deleteMsgTitle, deleteQstn + " \"" + eval.Titolo + "\" ?", yesTxt, noTxt))
                {
                    EvalFuncs.DeleteEval(eval);
                    ReloadHistories();
                }
            }
            else
            {
                var warningMsg = Dictionary.ResourceManager.GetString("Warning", Dictionary.Culture);
                var deleteWarn = Dictionary.ResourceManager.GetString("PrecDelete", Dictionary.Culture);
                var OkTxt = Dictionary.ResourceManager.GetString("Ok", Dictionary.Culture);
                await DisplayAlert(warningMsg, deleteWarn, OkTxt);
            }
        }

        private void Tb_ShowFilter_Clicked(object sender, EventArgs e)
        {
            if ((string)Tb_ShowFilter.Icon == "Tb_SearchIco.png")
                Tb_ShowFilter.Icon = "Tb_EndSearchIco.png";
            else Tb_ShowFilter.Icon = "Tb_SearchIco.png";
        }

        /// <summary>
        /// Setting SelectedItem to null raises this event again with a null item, which the null
        /// check skips; it also lets the same row be picked twice in a row.
        /// </summary>
        private void ListViewHistory_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var eval = (e.SelectedItem as ValutazioneM);
                listViewHistory.SelectedItem = null;
                // The id is written before the push, so the setting already holds the chosen
                // assessment when Evaluation is built.
                App.Database.UpdateSetting(new SettingM(
                    AppConstants.DbSettingKeys[Convert.ToInt32(EnumDbSettings.CURRENT_EVAL)],
                    eval.Id.ToString()));
                Navigation.PushAsync(new Evaluation(false), true);
            }
        }

        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ReloadHistories();
        }
        
        private void OnSearch(object sender, EventArgs e)
        {
            ReloadHistories();
        }
        
        private void DPEnd_DateSelected(object sender, DateChangedEventArgs e)
        {
            // An end date before the begin date or after today is rejected by putting the previous
            // date back.
            if (e.NewDate < DPBegin.Date || e.NewDate > DateTime.Today)
            {
                DPEnd.Date = e.OldDate;
                ErrorPickDateEnd = true;
            }
            else if (!ErrorPickDateEnd)
            {
                // One second is added to the picked midnight, e.g. picking a day gives 00:00:01 of
                // that day as the upper bound.
                vm.DataFineFilter = e.NewDate.AddSeconds(1);
                ReloadHistories();
            }

            ErrorPickDateEnd = false;
        }

        private void DPBegin_DateSelected
            (object sender, DateChangedEventArgs e)
        {
            // A begin date later than the current end date is rejected the same way, restoring the
            // old value.
            if (e.NewDate > DPEnd.Date)
            {
                DPBegin.Date = e.OldDate;
                ErrorPickDateBegin = true;
            }
            else if(!ErrorPickDateBegin)
            {
                // The filter is midnight of the picked day itself: LoadHistories compares whole
                // days, so an assessment saved on that day stays listed.
                vm.DataInizioFilter = e.NewDate;
                ReloadHistories();
            }

            ErrorPickDateBegin = false;
        }
        
        private void ReloadHistories()
        {
            listViewHistory.BeginRefresh();
            vm.LoadHistories();
            listViewHistory.EndRefresh();
        }
    }
}
