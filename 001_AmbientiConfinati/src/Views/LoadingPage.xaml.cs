/*
 * Shows a modal waiting page while one background job runs, with the job picked by the
 * constructor: checking whether the user can log in, uploading a list of evaluations, or
 * downloading evaluations from a start date. Each job runs on a task started off the UI thread and
 * sends its UI work back through Device.BeginInvokeOnMainThread. The upload and download jobs read
 * the reply's first character as a result code and the text after it as the message, then show a
 * toast and close the modal. The back button is disabled, so only a finished job closes the page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AmbientiConfinati.Funcs;
using AmbientiConfinati.Messages;
using AmbientiConfinati.Model;
using AmbientiConfinati.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AmbientiConfinati.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : ContentPage
    {
        readonly LoadingPageVM vm;
        public LoadingPage()
        {
            InitializeComponent();
            // Each constructor gives the view model its own mode string, here the empty one.
            BindingContext = vm = new LoadingPageVM("");
            Task.Factory.StartNew(async () =>
            {
                if (await vm.CanLogin())
                {
                    // A successful check is broadcast as a UserLogged message under an empty
                    // message name, so only subscribers to that name react; a failed check logs
                    // the account out instead.
                    Device.BeginInvokeOnMainThread(()=>MessagingCenter.Send(new UserLogged(true), ""));

                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => LoginFuncs.LogoutAccount());
                }
            });
        }
        public LoadingPage(List<ValutazioneM> evals)
        {
            InitializeComponent();
            BindingContext = vm = new LoadingPageVM("u");
            Task.Factory.StartNew(async () =>
            {
                string answ = await vm.UploadEvals(evals);
                string infotype = "success";

                // UploadEvals always answers a result code ("1" means success), a space and a
                // message key, so "1 EvalSent" shows the EvalSent text.
                string resultType = answ.Substring(0, 1);
                // Dropping two characters skips the code and its separator, so a reply shorter
                // than two characters throws here.
                answ = answ.Substring(2);

                // Any code other than "1" turns the toast into an error.
                if (resultType != "1")
                {
                    infotype = "error";
                }


                Device.BeginInvokeOnMainThread(() =>
                {
                    PopModalAsync();
                    vm.ShowToastMsg(answ, infotype);
                });

            }); // End Task.Factory
        }

        public LoadingPage(DateTime dataInizio)
        {
            InitializeComponent();
            BindingContext = vm = new LoadingPageVM("d");
            Task.Factory.StartNew(async () =>
            {

                string answ = await vm.DwnEvals(dataInizio);
                string infotype = "success";

                // Parsed the same way as an upload reply: code first, then the message from the
                // third character on.
                string resultType = answ.Substring(0, 1);
                answ = answ.Substring(2);

                if (resultType != "1")
                {
                    infotype = "error";
                }

                vm.ShowToastMsg(answ, infotype);

                Device.BeginInvokeOnMainThread(() => PopModalAsync());

            }); // End Task.Factory
        }


        private void PopModalAsync()
        {
            // The returned task is not awaited, so the modal closes after this method has already
            // returned.
            Navigation.PopModalAsync();
        }
        

        //here override back button because we dont pop the modal
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, which keeps the modal open.
            return true;
        }
    }
}
