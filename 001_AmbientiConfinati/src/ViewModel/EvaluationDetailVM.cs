/*
 * Drives a form for an evaluation's title, sector, place, description and worker details in one of
 * three modes, picked by the constructor: a blank form that creates a record, an edit form bound
 * to an existing evaluation, and a confirmation step. Creating a record inserts it, stores its id
 * under the current-evaluation setting and opens the evaluation page. Saving and confirming reload
 * the record for EvalFuncs.GetCurrentEvalId(), copy the form fields onto it and write it back.
 * Confirming also stamps a UTC save time, returns to the root page, shows a toast and opens an
 * upload popup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using AmbientiConfinati.Data;
using AmbientiConfinati.Funcs;
using AmbientiConfinati.Model;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace AmbientiConfinati.ViewModel
{
    public class EvaluationDetailVM : AbstractViewModel
    {
        #region Public Fields
        public string Title { get; set; }
        public string InsertHere { get; set; }
        public string TitleLbl { get; set; }
        public string TitlePH { get; set; }
        public string TitleTxt { get; set; }
        public string SettoreLbl { get; set; }
        public string SettoreTitle { get; set; }
        public IList<string> SettoreItems { get; set; }
        /// <summary>
        /// Index into SettoreItems. CommonInit sets it to -1, meaning no sector is chosen yet.
        /// </summary>
        public int SettoreSel { get; set; }
        public string StartEvalTxt { get; set; }
        public bool StartEvalVis { get; set; }
        public IList<ToolbarItem> ToolbarItems { get;set; }
        public ToolbarItem SaveDetails { get; set; }
        public string LuogoTxt { get; set; }
        public string LuogoPH { get; set; }
        public string GeneralDescTxt { get; set; }
        public string GeneralDescPH { get; set; }
        public string NamePH { get; set; }
        public string NameTxt { get; set; }
        public string SurnamePH { get; set; }
        public string SurnameTxt { get; set; }
        public string RuoloTxt { get; set; }
        public string RuoloPH { get; set; }
        public string YExpTxt { get; set; }
        public string YExpPH { get; set; }
        public string PersonalInfoTitle { get; set; }
        public bool DetailsVis { get; set; }
        public string ConfirmEvalTxt { get; set; }
        public bool ConfirmEvalVis { get; set; }
        #endregion



        #region Commands
        public ICommand SaveDetailsCmd { get; set; }
        public ICommand ConfirmDetailsCmd { get; set; }
        /// <summary>
        /// Like the other properties it raises no change notification when set. Only
        /// EditDetailsFunc notifies the view when it changes.
        /// </summary>
        public bool ConfirmEditEn { get; set; }
        public ICommand EditDetailsCmd { get; set; }
        #endregion



        #region Private Fields
        /// <summary>
        /// Set by the second constructor, or by StartEvalFuncAsync when a new record is created.
        /// CommonSaveDetailsFunc does not read it.
        /// </summary>
        private ValutazioneM Eval;
        private bool NewEval;
        #endregion



        #region Costructors
        /// <summary>
        /// Blank-form mode. The save command starts a new evaluation, and the details and confirm
        /// sections stay hidden.
        /// </summary>
        public EvaluationDetailVM()
        {
            CommonInit();
            Title = Resources.Dizionario.Dictionary.Evaluation;
            StartEvalTxt = Resources.Dizionario.Dictionary.StartEval;
            SaveDetailsCmd = new Command(async () => await StartEvalFuncAsync());
            DetailsVis = false;
            StartEvalVis = true;
            ConfirmEvalVis = false;
            ConfirmEditEn = true;
        }
        public EvaluationDetailVM(ValutazioneM eval, bool confirm = false, bool newEval = false)
        {
            Eval = eval;
            NewEval = newEval;
            // CommonInit must run before the fields are copied, because it resets SettoreSel to
            // -1. If the order were reversed, the stored sector would be lost.
            CommonInit();
            TitleTxt = Eval.Titolo;
            SettoreSel = Eval.Settore;
            LuogoTxt = Eval.Luogo;
            GeneralDescTxt = Eval.GeneralDesc;
            NameTxt = Eval.NomeLav;
            SurnameTxt = Eval.CognomeLav;
            RuoloTxt = Eval.Ruolo;
            YExpTxt = Eval.YExp.ToString();
            // Confirm mode shows the fields read-only (ConfirmEditEn false) until the edit command
            // unlocks them.
            if (confirm)
            {
                Title = Resources.Dizionario.Dictionary.ConfirmDetails;
                ConfirmEvalTxt = Resources.Dizionario.Dictionary.ConfirmEvalTxt;
                ConfirmDetailsCmd = new Command(async () => await ConfirmDetailsFunc());
                EditDetailsCmd = new Command(EditDetailsFunc);
                ConfirmEvalVis = true;
                DetailsVis = false;
                ConfirmEditEn = false;
            }
            else
            {
                Title = Resources.Dizionario.Dictionary.EvaluationDetails;
                DetailsVis = true;
                ConfirmEvalVis = false;
                // SaveDetailsCmd is only created when Precompilata is 0. For any other value it
                // stays null, so the save button has no action.
                if (Eval.Precompilata == 0)
                    SaveDetailsCmd = new Command(async () => await SaveDetailsFunc());
                if (Eval.Precompilata == 1)
                    ConfirmEditEn = false;
                else
                    ConfirmEditEn = true;
            }
            StartEvalVis = false;
        }
        #endregion



        #region Private Methods
        private void CommonInit()
        {
            InsertHere = Resources.Dizionario.Dictionary.InsertHere;
            TitleLbl = Resources.Dizionario.Dictionary.EvaluationTitle + " *";
            TitlePH = Resources.Dizionario.Dictionary.TitlePH;
            LuogoPH = Resources.Dizionario.Dictionary.LuogoPH;
            GeneralDescPH = Resources.Dizionario.Dictionary.GeneralDescPH;
            NamePH = Resources.Dizionario.Dictionary.NamePH;
            SurnamePH = Resources.Dizionario.Dictionary.SurnamePH;
            RuoloPH = Resources.Dizionario.Dictionary.RuoloPH;
            YExpPH = Resources.Dizionario.Dictionary.YExpPH;
            PersonalInfoTitle = Resources.Dizionario.Dictionary.InfoWorker;
            SettoreLbl = Resources.Dizionario.Dictionary.SettoreLbl + " *";
            SettoreTitle = Resources.Dizionario.Dictionary.SettoreSelect;
            SettoreItems = new List<string>();
            // Each key in AppConstants.CatEvaluation is looked up in the resource dictionary for
            // the current culture. Item positions therefore follow the CatEvaluation order, which
            // the index stored in Settore relies on.
            foreach (string s in AppConstants.CatEvaluation)
                SettoreItems.Add(Resources.Dizionario.Dictionary.ResourceManager.GetString(s, Resources.Dizionario.Dictionary.Culture));
            SettoreSel = -1;
        }


        private async Task StartEvalFuncAsync()
        {
            Eval = new ValutazioneM(TitleTxt.Trim(), SettoreSel);
            // Optional fields are only copied when they are non-empty. Otherwise the values from
            // the ValutazioneM constructor remain.
            if (!string.IsNullOrEmpty(LuogoTxt))
                Eval.Luogo = LuogoTxt.Trim();
            if (!string.IsNullOrEmpty(GeneralDescTxt))
                Eval.GeneralDesc = GeneralDescTxt.Trim();
            if (!string.IsNullOrEmpty(NameTxt))
                Eval.NomeLav = NameTxt.Trim();
            if (!string.IsNullOrEmpty(SurnameTxt))
                Eval.CognomeLav = SurnameTxt.Trim();
            if (!string.IsNullOrEmpty(RuoloTxt))
                Eval.Ruolo = RuoloTxt.Trim();
            if (!string.IsNullOrEmpty(YExpTxt))
                Eval.YExp = Convert.ToInt32(Math.Round(Convert.ToDouble(YExpTxt)));
            int id = App.Database.InsertValutazione(Eval);
            // The id returned by the insert is saved under the CURRENT_EVAL setting key so that
            // later steps can address this record.
            App.Database.UpdateSetting(new SettingM(AppConstants.DbSettingKeys[(int)EnumDbSettings.CURRENT_EVAL], id.ToString()));
            await Navigation.PushAsync(new Views.Evaluation(true));
        }

        private async Task SaveDetailsFunc()
        {
            // Passing false leaves DataSalvataggio untouched, so a plain edit does not count as a
            // completed save.
            CommonSaveDetailsFunc(false);
            await Navigation.PopAsync();
        }

        private async Task ConfirmDetailsFunc()
        {
            int id = CommonSaveDetailsFunc();
            await Navigation.PopToRootAsync();
            // The toast and popup are shown after the stack is popped to the root, so they appear
            // over the root page.
            ToastConfig toastConf = new ToastConfig(Resources.Dizionario.Dictionary.EvalSaved);
            toastConf.SetDuration(3000);
            toastConf.SetBackgroundColor((System.Drawing.Color)Color.Green);
            Dialogs.Toast(toastConf);
            // The record is read again by id, so the popup receives the stored version, including
            // the recalculated Csri.
            await Navigation.PushPopupAsync(new Views.Popup(EnumPopups.EvalUpl, App.Database.GetValutazione(id)));
        }

        private void EditDetailsFunc()
        {
            ConfirmEditEn = true;
            OnPropertyChanged(nameof(ConfirmEditEn));
        }

        /// <summary>
        /// Fetches the current evaluation from the database, recalculates Csri from that stored
        /// record, and resets Synced to 0. It then overwrites the form fields, optionally sets
        /// DataSalvataggio, and writes the record back with InsertValutazione. The id is returned
        /// even when no update happened.
        /// </summary>
        private int CommonSaveDetailsFunc(bool saveDate = true)
        {
            ValutazioneM eval = App.Database.GetValutazione(EvalFuncs.GetCurrentEvalId());
            // An Id of 0 or less is treated as no stored record, so nothing is written.
            if (eval.Id > 0)
            {
                eval.Csri = EvalFuncs.CSRI_Calc(eval);
                eval.Synced = 0;
                eval.Titolo = TitleTxt.Trim();
                eval.Settore = SettoreSel;
                eval.Luogo = LuogoTxt.Trim();
                eval.GeneralDesc = GeneralDescTxt.Trim();
                eval.NomeLav = NameTxt.Trim();
                eval.CognomeLav = SurnameTxt.Trim();
                eval.Ruolo = RuoloTxt.Trim();
                if (!string.IsNullOrEmpty(YExpTxt))
                    eval.YExp = Convert.ToInt32(Math.Round(Convert.ToDouble(YExpTxt)));
                if (saveDate)
                    eval.DataSalvataggio = DateTime.UtcNow;
                App.Database.InsertValutazione(eval);
            }
            return eval.Id;
        }
        #endregion
    }
}
