/*
 * Walks the user through the yes/no questions of one category of an evaluation, one question at a
 * time. The constructor loads the answer grid Answ from the evaluation, sets the index to -1 and
 * calls ShowNextQuestion, which moves to question 0. Moving forward or back changes
 * currentQuestion and calls CommonUpdate, which saves the answers, briefly locks the buttons, and
 * rebuilds the question text, the image and the button colours. A No answer is stored as 0; after
 * the last question the answers are saved and the page is popped. When Precompilata is non-zero,
 * no answer is written and the buttons stay disabled.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows.Input;

using AmbientiConfinati.Funcs;
using AmbientiConfinati.Data;
using AmbientiConfinati.Model;
using Xamarin.Forms;
using AmbientiConfinati.Resources.Dizionario;

namespace AmbientiConfinati.ViewModel {

    public class QuestionVM : AbstractViewModel
    {
        /// <summary>
        /// Index into Answ, AppConstants.QuestionsOrder and AppConstants.CatQuestionsTitle; it must
        /// be valid for all three.
        /// </summary>
        public int currentCat;
        int questionCount;
        public int currentQuestion;
        public string currentGuid;
        public string currentTitle;
        public ValutazioneM Eval;
        /// <summary>
        /// Answ[category][question] holds 1 for yes and 0 for no; any other value is shown with the
        /// neutral colours in CommonUpdate.
        /// </summary>
        public List<List<int>> Answ;

        public string Title { get; set; }
        public string ColorCat { get; set; }
        public string QuestTxt { get; set; }

        public string YesText { get; set; }
        public string NoText { get; set; }

        public ICommand SelNo { get; set; }
        /// <summary>
        /// Opens the gallery on the photos of this evaluation's current category.
        /// </summary>
        public ICommand Tb_OpenGalleryCmd { get; set; }

        public bool YesEn { get; set; }
        public bool NoEn { get; set; }
        public ImageSource QuestionImage { get; set; }

        /// <summary>
        /// Border (BC) and background (BG) colours of the Yes and No buttons, set by CommonUpdate
        /// from the stored answer.
        /// </summary>
        public Color BCbY { get; set; }
        public Color BCbN { get; set; }
        public Color BGbY { get; set; }
        public Color BGbN { get; set; }

        public IList<ToolbarItem> ToolbarItems { get; set; }
        public ToolbarItem GalleryIco { get; set; }
        public ToolbarItem CameraIco { get; set; }

       

        /// <summary>
        /// The constructor dereferences val, and cat must index the AppConstants tables, or
        /// construction throws.
        /// </summary>
        public QuestionVM(ValutazioneM val, int cat)
        {
            Eval = val;
            
            Answ = EvalFuncs.GetAnswFromEval(Eval);
           
            currentCat = cat;
            if (currentCat == 0)
            {
                ColorCat = "#283593";
            }
            if (currentCat == 1)
            {
                ColorCat = "#283593";
            }
            if (currentCat == 2)
            {
                ColorCat = "#283593";
            }

            if (currentCat == 3)
            {
                ColorCat = "#283593";
            }


            YesText = Dictionary.Yes;
            NoText = Dictionary.No;

            Title = Dictionary.ResourceManager.GetString(AppConstants.CatQuestionsTitle[currentCat], Dictionary.Culture);

            SelNo = new Command(SelNoFunc);
            Tb_OpenGalleryCmd = new Command(async () => await Navigation.PushAsync(new Views.Gallery(currentGuid, currentCat)));

            

            // Starting at -1 lets the first ShowNextQuestion step to 0; questionCount must be set
            // before that call.
            currentQuestion = -1;
            currentGuid = Eval.Guid;
            currentTitle = Eval.Titolo;
            questionCount = AppConstants.QuestionsOrder[currentCat].Count;

            ShowNextQuestion(false);
          
        }

        void SelNoFunc()
        {

            // For a record with non-zero Precompilata, the answer is left untouched and No only
            // advances.
            if (Eval.Precompilata == 0)
            {
                Answ[currentCat][currentQuestion] = 0;
            }
            
            ShowNextQuestion(true);

        }
        /// <summary>
        /// With questionCount 5, indexes run 0 to 4. At 4, a call with autoesc true saves and pops
        /// the page, while a call with false does nothing. With questionCount 0, the constructor
        /// shows no question.
        /// </summary>
        public void ShowNextQuestion(bool autoesc = false)
        {
            if (currentQuestion < questionCount - 1)
            {
                currentQuestion++;

                CommonUpdate();
               
            }
            else
            {
                if (autoesc)
                {
                    if (Eval.Precompilata == 0)
                    {
                        EvalFuncs.UpdateAnsw(Eval, Answ);
                    }
                  
                    // The pop is not awaited.
                    Navigation.PopAsync();
                }
            }
        }
        /// <summary>
        /// Returning false makes Device.StartTimer fire this callback only once; it re-enables both
        /// buttons on the main thread.
        /// </summary>
        private bool TimerElapsed()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                YesEn = true;
                NoEn = true;
                OnPropertyChanged(nameof(YesEn));
                OnPropertyChanged(nameof(NoEn));
            });
            return false;
        }
        void CommonUpdate()
        {
            // The current Answ grid is saved every time the displayed question changes, and both
            // buttons are then locked for 1.5 seconds.
            if (Eval.Precompilata == 0)
            {
                //update db entry
                EvalFuncs.UpdateAnsw(Eval, Answ);

                YesEn = false;
                NoEn = false;
                OnPropertyChanged(nameof(YesEn));
                OnPropertyChanged(nameof(NoEn));
                Device.StartTimer(new TimeSpan(0, 0, 0, 1, 500), TimerElapsed);
            }
            else
            {
                // For a record with non-zero Precompilata, the buttons stay disabled with no
                // timer, so answers cannot be changed.
                YesEn = false;
                NoEn = false;
                OnPropertyChanged(nameof(YesEn));
                OnPropertyChanged(nameof(NoEn));
            }             
            
            // For example, with currentQuestion 2 of 10 the text reads "3 / 10 : " followed by the
            // localised question.
            QuestTxt = (currentQuestion + 1) + " / " + questionCount + " : " + Dictionary.ResourceManager.GetString(AppConstants.QuestionsOrder[currentCat][currentQuestion], Dictionary.Culture);
            OnPropertyChanged(nameof(QuestTxt));

            var assembly = typeof(App).GetTypeInfo().Assembly;
            string AssemblyName = assembly.GetName().Name;          

            // Names are one-based; with category index 1 and question index 3, the code looks for
            // "<assembly>.Resources.Images.2_4.png". If that name is missing, it falls back to the
            // category image "2.png". The check uses the assembly-name prefix, while the load uses
            // AppConstants.embeddedImages.
            var MatchImg = AssemblyName + ".Resources.Images." + (currentCat + 1) + "_" + (currentQuestion + 1) + ".png";

            bool ExistImg = false;
            foreach(var emImage in assembly.GetManifestResourceNames())
            {
                if(emImage == MatchImg)
                {
                    ExistImg = true;
                    break;
                }
            }

            if(ExistImg)
            {
                QuestionImage = ImageSource.FromResource($"{AppConstants.embeddedImages}{currentCat + 1}_{currentQuestion + 1}.png");
            }
            else
            {
                QuestionImage = ImageSource.FromResource($"{AppConstants.embeddedImages}{currentCat + 1}.png");
            }
           
            OnPropertyChanged(nameof(QuestionImage));

            // An answer of 1 shows Yes in green and No in grey, and 0 shows the reverse; anything
            // else shows both buttons in indigo.
            if (Answ[currentCat][currentQuestion] == 1)
            {

                BCbY = Color.FromHex(AppConstants.Green800);
                BCbN = Color.FromHex(AppConstants.Grey600);
                BGbN = Color.FromHex(AppConstants.Grey600);
                BGbY = Color.FromHex(AppConstants.Green800);

            }
            else if (Answ[currentCat][currentQuestion] == 0)
            {

                BCbY = Color.FromHex(AppConstants.Grey600);
                BCbN = Color.FromHex(AppConstants.Green800);
                BGbN = Color.FromHex(AppConstants.Green800);
                BGbY = Color.FromHex(AppConstants.Grey600);

            }
            else
            {
                BCbN = Color.FromHex(AppConstants.Indigo400);
                BCbY = Color.FromHex(AppConstants.Indigo400);
                BGbN = Color.FromHex(AppConstants.Indigo400);
                BGbY = Color.FromHex(AppConstants.Indigo400);

            }
            OnPropertyChanged(nameof(BCbN));
            OnPropertyChanged(nameof(BCbY));
            OnPropertyChanged(nameof(BGbN));
            OnPropertyChanged(nameof(BGbY));
        }

        /// <summary>
        /// Stops at the first question; moving back still saves through CommonUpdate.
        /// </summary>
        public void ShowPrevQuestion()
        {
            if (currentQuestion > 0)
            {
                currentQuestion--;
                CommonUpdate();
            }
        }
    }

}
