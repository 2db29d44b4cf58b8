/*
 * Shows the details form for an evaluation, either loaded by id for viewing or editing, or blank
 * for starting a new one. Each constructor builds an EvaluationDetailVM as the binding context and
 * then runs CommonInit, which gives the view model this page's navigation and toolbar. Toolbar
 * buttons are removed or added depending on the confirm flag, the Precompilata value and whether
 * the title and sector inputs are valid. A null Eval marks the blank form, which enables a start
 * button instead of showing the save item.
 */
using AmbientiConfinati.Data;
using AmbientiConfinati.Model;
using AmbientiConfinati.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AmbientiConfinati.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EvaluationDetail : ContentPage
    {
        EvaluationDetailVM vm;
        /// <summary>
        /// Stays null when the parameterless constructor is used; EnableSaveStartBtns relies on
        /// this to tell the two modes apart.
        /// </summary>
        ValutazioneM Eval;
        /// <summary>
        /// Once true, EnableSaveStartBtns never adds the save item back.
        /// </summary>
        bool Confirm;

        public EvaluationDetail (int evalId, bool confirm = false, bool newEval = false)
		{
			InitializeComponent ();

            Confirm = confirm;
            
            Eval = App.Database.GetValutazione(evalId);

            BindingContext = vm = new EvaluationDetailVM (Eval, confirm, newEval);

            // Must run after vm is assigned, because CommonInit writes the page's navigation and
            // toolbar into the view model.
            CommonInit();

            // An evaluation with Precompilata equal to 1 gets no save item and no personal info
            // section.
            if (Eval.Precompilata == 1)
                {
                if (ToolbarItems.Contains(SaveDetails))
                {
                    ToolbarItems.Remove(SaveDetails);
                }
                   
                PersonalStackTitle.IsVisible = false;
                PersonalInfoStack.IsVisible = false;
            }

            // In confirm mode the edit item replaces the save item; otherwise the edit item is
            // removed.
            if (confirm)
            {
                EditDetails.Clicked += EditDetails_Clicked;
                if (ToolbarItems.Contains (SaveDetails))
                {
                    this.ToolbarItems.Remove (SaveDetails);
                }
            }
            else
            {
                if (ToolbarItems.Contains (EditDetails))
                {
                    this.ToolbarItems.Remove (EditDetails);
                }
            }
            TitleValEntry.ReturnType = ReturnType.Next;
            TitleValEntry.ReturnCommand = new Command(() => SettorePicker.Focus());
            // Only Android chains the later entries to move focus on Return; on iOS only the title
            // entry does this.
            switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        break;
                    case Device.Android:
                        LuogoEntry.ReturnType = ReturnType.Next;
                        NameWorkerEntry.ReturnType = ReturnType.Next;
                        SurnameWorkerEntry.ReturnType = ReturnType.Next;
                        RuoloEntry.ReturnType = ReturnType.Next;
                        LuogoEntry.ReturnCommand = new Command(() => GeneralDescEntry.Focus());
                        NameWorkerEntry.ReturnCommand = new Command(() => SurnameWorkerEntry.Focus());
                        SurnameWorkerEntry.ReturnCommand = new Command(() => RuoloEntry.Focus());
                        RuoloEntry.ReturnCommand = new Command(() => YExpEntry.Focus());
                        break;
                }
        }

        /// <summary>
        /// Removes the edit item after it is tapped, so it can be used only once per page.
        /// </summary>
        private void EditDetails_Clicked(object sender, EventArgs e)
        {
            if (ToolbarItems.Contains(EditDetails))
            {
                this.ToolbarItems.Remove(EditDetails);
            }
        }
        public EvaluationDetail()
        {
            InitializeComponent();
            BindingContext = vm = new EvaluationDetailVM ();
            // Stays disabled until EnableSaveStartBtns finds a valid title and a chosen sector.
            StartEvalBut.IsEnabled = false;
            TitleValEntry.Focus();

            CommonInit();

            // The blank form starts with neither the save item nor the edit item.
            if (ToolbarItems.Contains(SaveDetails))
            {
                ToolbarItems.Remove(SaveDetails);
            }
            if (ToolbarItems.Contains(EditDetails))
            {
                ToolbarItems.Remove(EditDetails);
            }

        }

        void CommonInit()
        {
            PersonalArrow.Source = ImageSource.FromResource(AppConstants.embeddedIcons + "expanded.png");

			vm.Navigation = this.Navigation;
			vm.ToolbarItems = this.ToolbarItems;
			vm.SaveDetails = SaveDetails;
            ScrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Never;

            TitleValEntry.TextChanged += TitleValEntry_TextChanged;
            SettorePicker.SelectedIndexChanged += SettorePicker_SelectedIndexChanged;
        }

        /// <summary>
        /// Toggles the personal info section; the arrow shows "expanded.png" while it is visible
        /// and "collapse.png" while it is hidden.
        /// </summary>
        public void ShowHidePersonalInfo(object sender, EventArgs args)
        {
            PersonalInfoStack.IsVisible = !PersonalInfoStack.IsVisible;

            if (PersonalInfoStack.IsVisible)
            {
                PersonalArrow.Source = ImageSource.FromResource(AppConstants.embeddedIcons + "expanded.png");
            }
            else
            {
                PersonalArrow.Source = ImageSource.FromResource(AppConstants.embeddedIcons + "collapse.png");
            }
        }

        void SettorePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            LuogoEntry.Focus();
            EnableSaveStartBtns();
        }

        void TitleValEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            EnableSaveStartBtns();
        }

        void EnableSaveStartBtns()
        {
            // The title must have more than one character after trimming, and a sector must be
            // chosen: " a " trims to length 1 and fails, while "ab" passes.
            if (!string.IsNullOrEmpty(TitleValEntry.Text) && TitleValEntry.Text.TrimStart().TrimEnd().Length > 1 && SettorePicker.SelectedIndex >= 0)
            {
                if (Eval != null) 
                {
                    // Adds the save item only for an evaluation with Precompilata equal to 0 that
                    // is not in confirm mode, and never adds a duplicate.
                    if (!ToolbarItems.Contains(SaveDetails) && Eval.Precompilata==0 && !Confirm)
                    {
                        ToolbarItems.Add(SaveDetails);
                    }
                }
                else 
                {
                    StartEvalBut.IsEnabled = true;
                }
            }
            else
            {
                // When the inputs become invalid, the save item is removed from an existing
                // evaluation's toolbar, or the start button is disabled on the blank form.
                if (Eval != null) 
                {
                    if (ToolbarItems.Contains(SaveDetails))
                    {
                        ToolbarItems.Remove(SaveDetails);
                    }
                }
                else
                {
                    StartEvalBut.IsEnabled = false;
                }
                    
            }
        }
    }
}
