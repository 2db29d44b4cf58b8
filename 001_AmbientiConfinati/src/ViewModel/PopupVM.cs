/*
 * Drives one popup whose texts, colours, visible parts and button actions are all chosen by the
 * EnumPopups mode passed to the constructor. The constructor first applies neutral defaults
 * through CommonInitialAlert, and the switch then overrides only what each mode needs. Evaluation
 * modes that lack their data keep those defaults. OkCmd and NoCmd route to OkFunc and NoFunc,
 * which branch on the same mode field to do one of several things: pop the popup stack, push a
 * follow-up popup or page, open a URI or close the app. Two chains run through NoFunc and OkFunc:
 * EvalAvvertimenti's No button leads to an EvalWarning popup, and EvalUpl leads to a ShowLinks
 * popup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using AmbientiConfinati.Data;
using AmbientiConfinati.Model;
using Xamarin.Forms;
using AmbientiConfinati.Funcs;
using AmbientiConfinati.Resources.Dizionario;
using AmbientiConfinati.Views;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using AmbientiConfinati.Interfaces;

namespace AmbientiConfinati.ViewModel
{
    public class PopupVM : AbstractViewModel
    {
        /// <summary>
        /// Read again by OkFunc and NoFunc, so the mode decides button behaviour long after the
        /// constructor has set the texts.
        /// </summary>
        public EnumPopups mode;
        /// <summary>
        /// Kept so that NoFunc can hand the same evaluation and category to the follow-up
        /// EvalWarning popup; SolCat defaults to -1, which the EvalAvvertimenti case rejects.
        /// </summary>
        ValutazioneM Eval;
        int SolCat;

        #region testogenerale

        public string HeaderBgColor { get; set; }
        public string HeaderText { get; set; }
        public string HeaderTextColor { get; set; }
        public bool EsitoLegendVis { get; set; }
        public ImageSource EsitoLegendImg { get; set; }
        public bool DiscAcceptVis { get; set; }
        public string DiscAcceptTxt { get; set; }
        public string BodyBgColor { get; set; }
        public string BodyText { get; set; }
        public string BodyTextColor { get; set; }
        public string FooterBgColor { get; set; }

        #endregion

        #region pulsanti

        public string OkText { get; set; }
        public string NoText { get; set; }

        public ICommand OkCmd { get; set; }
        public bool OkCmdEnable { get; set; }
        public ICommand NoCmd { get; set; }
        public bool NoCmdEnable { get; set; }
        public bool NoVis { get; set; }

        #endregion

        /// <summary>
        /// warnCat is read only by the EvalWarning case, where it becomes the body text. For
        /// example, a Disclaimer popup sets only HeaderText, so its body is
        /// Dictionary.InitialAlert, its Ok button reads Dictionary.Close and No stays hidden.
        /// </summary>
        public PopupVM(EnumPopups type, ValutazioneM val = null, int solCat = -1, string warnCat = "", string text = "")       
        {
            mode = type;
            Eval = val;
            SolCat = solCat;
            FooterBgColor = "#ffffff";

            EsitoLegendVis = false;
            NoVis = DiscAcceptVis = false;

            // Both buttons start enabled; only the Initial mode disables Ok.
            OkCmdEnable = NoCmdEnable = true;

            OkCmd = new Command(async () => await OkFunc());
            NoCmd = new Command(async () => await NoFunc());

            // Must run before the switch so that each case overrides only the fields it cares
            // about.
            CommonInitialAlert();

            switch (mode)
            {
                case EnumPopups.Initial:
                    // The No button is shown and the accept element appears, while Ok starts
                    // disabled; pressing No in this mode calls CloseApp in NoFunc.
                    NoVis = DiscAcceptVis = true;
                    OkCmdEnable = false;
                    HeaderText = Dictionary.AcceptInitial;
                    DiscAcceptTxt = Dictionary.DiscAcceptTxt;
                    NoText = Dictionary.No;
                    OkText = Dictionary.Yes;
                    break;

                case EnumPopups.Disclaimer:
                    HeaderText = Dictionary.Disc;
                    break;

                case EnumPopups.EvalAvvertimenti:
                    // Without an evaluation or with a negative category, the popup keeps the
                    // initial-alert body and leaves HeaderText unset.
                    if (Eval != null && SolCat >= 0)
                    {
                        CommonEvalAlert();
                        NoVis = true;
                        HeaderText = Dictionary.SolutionVoices;                       
                        BodyText = Funcs.EvalFuncs.GetWarnings(SolCat, Eval, false);
                        // No is relabelled because in this mode NoFunc replaces the popup with an
                        // EvalWarning popup for the same category.
                        NoText = Dictionary.CatWarnings;
                    }
                    break;

                case EnumPopups.EvalWarning:
                    // warnCat is the text that NoFunc obtains from CheckDanger; if it is empty,
                    // the popup keeps the default body.
                    if (Eval != null && warnCat != "")
                    {
                        CommonEvalAlert();
                        HeaderText = Dictionary.CriticalVoices;
                        BodyText = warnCat;
                    }
                    break;

                case EnumPopups.LoginHelp:
                    NoVis = true;
                    HeaderText = Dictionary.InfoLogin;
                    BodyText = Dictionary.InfoLoginMex;
                    OkText = Dictionary.YesOpenHelp;
                    break;

                case EnumPopups.SignupWarning:
                    HeaderText = Dictionary.InfoLogin;
                    BodyText = Dictionary.InfoSignUpMex;
                    OkText = Dictionary.Ok;
                    break;

                case EnumPopups.EvalDwn:
                  NoVis = true;
                  HeaderText = Dictionary.DownloadEval;
                  BodyText = Dictionary.EvalDwnMex;
                  NoText = Dictionary.No;
                  OkText = Dictionary.YesDwn;
                  break;
                case EnumPopups.Privacy:
                    HeaderText = Dictionary.Privacy;
                    BodyText = Dictionary.PrivacyText;
                    break;
                case EnumPopups.OSCredits:
                    HeaderText = Dictionary.ReadOSCredits;
                    BodyText = Dictionary.OSCreditsText;
                  break;
                case EnumPopups.LegendaVal:
                    EsitoLegendVis = true;
                    // The legend image is read from the embedded resources under the
                    // AppConstants.embeddedImages prefix.
                    EsitoLegendImg = ImageSource.FromResource(AppConstants.embeddedImages + "EsitoLegend.png");
                    HeaderText = Dictionary.InfoLegendVal;
                    BodyText = Dictionary.InfoLegendAllText;
                    break;

                case EnumPopups.EvalUpl:
                    // Eval is required because OkFunc puts it into the list that it uploads.
                    if(Eval != null)
                    {
                        NoVis = true;
                        HeaderText = Dictionary.UploadEval;
                        BodyText = Dictionary.EvalUplMex;
                        NoText = Dictionary.No;
                        OkText = Dictionary.YesUpl;
                    }
                    break;
                case EnumPopups.ShowLinks:
                    NoVis = true;
                    HeaderText = Dictionary.Useful_links;
                    BodyText = Dictionary.Useful_linksMex;
                    NoText = Dictionary.No;
                    OkText = Dictionary.Yes;
                    break;
            }
        }

        /// <summary>
        /// Sets the default texts and the white header with black text that every mode starts from;
        /// BodyBgColor and BodyTextColor copy the header values, so set those first.
        /// </summary>
        void CommonInitialAlert()
        {
            NoText = Dictionary.No;
            OkText = Dictionary.Close;
            HeaderBgColor = "#ffffff";
            HeaderTextColor = "#000000";
            BodyBgColor = HeaderBgColor;
            BodyText = Dictionary.InitialAlert;
            BodyTextColor = HeaderTextColor;
        }
        /// <summary>
        /// Overrides only Ok's label and the colours, giving the body a light grey background;
        /// NoText stays as CommonInitialAlert set it unless the calling case changes it.
        /// </summary>
        void CommonEvalAlert()
        {
            OkText = Dictionary.Ok;
            HeaderBgColor = "#ffffff";
            HeaderTextColor = "#000000";
            BodyBgColor = "#F5F5F5";
            BodyTextColor = "#000000";  
        }
        /// <summary>
        /// The checks are independent, but mode holds one value, so at most one branch runs; modes
        /// not listed do nothing on No.
        /// </summary>
        async Task NoFunc()
        {

            if (mode == EnumPopups.Initial)
            {
                // The call is not awaited and no popup is popped first.
                Xamarin.Forms.DependencyService.Get<IBehaviors>().CloseApp();
            }
            if(mode == EnumPopups.EvalAvvertimenti)
            {
                // The stack is cleared before the warning popup is pushed, so only the new popup
                // remains on screen.
                await Navigation.PopAllPopupAsync();
                string catWarn = EvalFuncs.CheckDanger(SolCat, Eval, false);
                await Navigation.PushPopupAsync(new Popup(EnumPopups.EvalWarning, Eval, SolCat, catWarn));
            }

            if (mode == EnumPopups.LoginHelp)
            {
                await Navigation.PopAllPopupAsync();
            }
            if (mode == EnumPopups.EvalDwn)
            {
                await Navigation.PopAllPopupAsync();
            }
            if (mode == EnumPopups.EvalUpl)
            {
                await Navigation.PopAllPopupAsync();
                // Even when the upload is declined, the useful-links popup is still offered.
                await showUsefulLink();
            }
            if (mode == EnumPopups.ShowLinks)
            {
                await Navigation.PopAllPopupAsync();
            }
        }
        /// <summary>
        /// Every mode except EvalUpl ends by popping all popups; for modes without a branch, such
        /// as Disclaimer or Privacy, Ok simply closes the popup.
        /// </summary>
        async Task OkFunc()
        {
            if (mode == EnumPopups.LoginHelp)
            {
                // OpenBrowser          
                Device.OpenUri(new Uri(AppConstants.pathHelpActivation));
               
            }
            if (mode == EnumPopups.EvalDwn)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The push runs on the main thread and is not awaited; DateTime.MinValue is
                    // what LoadingPage receives for a download.
                    Navigation.PushModalAsync(new LoadingPage(DateTime.MinValue));
                });
                
            }
            if (mode == EnumPopups.EvalUpl)
            {
                List<ValutazioneM> valutazioni = new List<ValutazioneM>();
                valutazioni.Add(Eval);
                // LoadingPage receives a one-item list holding this evaluation, and the push is
                // awaited before the links popup is shown.
                await Navigation.PushModalAsync(new LoadingPage(valutazioni));
                await showUsefulLink();
            }
            if (mode == EnumPopups.ShowLinks)
            {
                await Navigation.PushAsync(new LinkUtili());
            }

            // Skipping the pop for EvalUpl keeps the ShowLinks popup that was just pushed on
            // screen; its own buttons later pop all popups.
            if (mode != EnumPopups.EvalUpl)
            {
                await Navigation.PopAllPopupAsync();
            }
        }
        /// <summary>
        /// Shared by NoFunc and OkFunc, so the EvalUpl popup offers the links popup whichever
        /// button is pressed.
        /// </summary>
        async Task showUsefulLink()
        {
            await Navigation.PushPopupAsync(new Popup(EnumPopups.ShowLinks));
        }
    }

}
