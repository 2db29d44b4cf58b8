// The app's jobs, each tried once through its pages on the host stand-in, as a user would.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using AmbientiConfinati.Data;
using AmbientiConfinati.Funcs;
using AmbientiConfinati.Model;
using AmbientiConfinati.Views;
using Xamarin.Forms;
using Xunit;
using R = AmbientiConfinati.Resources.Dizionario.Dictionary;

namespace AmbientiConfinati.Tests
{
    /// <summary>
    /// Joining the "app" collection gives this class the one shared Service fixture, and the
    /// assembly turns test parallelization off. Tests therefore run one at a time, which matters
    /// because Phone keeps the running app and screen in static fields.
    /// </summary>
    [Collection("app")]
    public class JobTests
    {
        readonly Service service;

        public JobTests(Service service)
        {
            this.service = service;
            // xUnit builds a new instance for every test, so this runs before each one. Clearing
            // the captured output means checks on Setup.Printed (toasts, opened addresses) see
            // only this test's lines.
            Setup.Forget();
        }

        /// <summary>Asserts the screen shows the text, printing the screen if not.</summary>
        static void Has(string text, string screen)
        {
            // string.Contains is an ordinal, case-sensitive match. Printing the whole screen on
            // failure shows what was there instead.
            Assert.True(screen.Contains(text), "\"" + text + "\" is not on the screen:\n" + screen);
        }

        [Fact]
        public void FirstStartStoresTheCaseStudiesOnceAndShowsLogin()
        {
            var phone = new Phone();
            // A phone over a new, empty data folder starts on the Login page.
            phone.On<Login>();
            phone.Start();
            // This rewinds the stored app version so the second Start over the same data runs as
            // if an older version had stored it. The count check then shows the case studies were
            // not stored a second time.
            App.Database.UpdateSetting(new SettingM(AppConstants.DbSettingKeys[(int)EnumDbSettings.VERSION_APP], "0.9"));
            phone.Start();
            phone.On<Login>();
            // The empty filter with 1 lists every stored case study.
            Assert.Equal(AppConstants.CaseStudies.Count, App.Database.GetValutazioniFilter("", 1).Count);
        }

        [Fact]
        public void DemoModeReachesHomeInItsDemoStateWithTheCaseStudies()
        {
            var phone = new Phone();
            phone.Do("tap DemoButton");
            // Entering demo mode still brings up the terms popup on Home, which must be accepted
            // before the page can be used.
            phone.AcceptTerms();
            phone.On<MainPage>();
            Has(R.DemoVersion, phone.Text);
            Has(R.ActivateApp, phone.Text);
            // In demo mode, Home shows no pending-upload counter.
            Assert.DoesNotContain(R.UplData, phone.Text);

            var archive = phone.Do("tap \"" + R.ViewArchive + "\"");
            Has("=== " + R.HistoryPreco + " ===", archive);
            // The demo archive lists three rows, and one of them is the first case study.
            Has("list listViewHistory: 3 rows", archive);
            Has(R.CaseStudy1, archive);
        }

        [Fact]
        public void DemoModeWithholdsTheOutcomeOfACompletedOwnAssessment()
        {
            var phone = new Phone();
            phone.Do("tap DemoButton");
            phone.AcceptTerms();
            // One answer string per category; 'y' taps Yes and 'n' taps No.
            phone.NewAssessment("Pit 5", "yny", "nnn", "nnnnnnnnnnn", "nnn");
            var page = phone.Text;
            Has(R.NotLoggedEval, page);
            // The outcome is withheld, so neither the risk index nor its legend icon and image are
            // rendered.
            Assert.DoesNotContain("CSRI", page);
            Assert.DoesNotContain("EsitoLegend.png", page);
            Assert.DoesNotContain("LegendIco", page);
            // The outcome title is greyed instead of taking a risk-band colour.
            Assert.Equal(Color.FromHex(AppConstants.Grey600), Phone.Label(R.EsitoTitle).TextColor);
        }

        [Fact]
        public void SignUpStoresTheAccountAndRefusesTheSameEmailAgain()
        {
            var phone = new Phone();
            string email = Phone.NewEmail();
            phone.Do("tap GoSignupButton");
            // The name and privacy toggle are set once. The loop refills only the fields that the
            // refusal dialog path requires again.
            phone.Do("type NomePersona Ada");
            phone.Do("toggle PrivacyAccept");
            // Both passes use the same email: the first is accepted, and the second gets the
            // already-registered error.
            foreach (var message in new[] { R.SignupDone, R.ErrorUserFound })
            {
                phone.Do("tap GoSignupButton");
                phone.Do("type email " + email);
                phone.Do("type Psw " + Phone.Password);
                Has(message, phone.Do("tap SignupButton"));
                // "1" answers the open dialog with its first button.
                phone.Do("1");
            }
            // After the refusal the sign-up page is still shown, and going back leads to Login.
            Has(R.SignUpTitle, phone.Text);
            Has(R.LoginMessage, phone.Do("back"));
        }

        [Fact]
        public void LoginRefusesAWrongPasswordThenLogsInAndARestartGoesStraightHome()
        {
            // The account is created with the app's own request straight to the service, not
            // through the pages.
            string email = Phone.SignUp();
            var phone = new Phone();
            phone.Do("type Username " + email);
            phone.Do("type Password wrong-password");
            Has(R.ErrorLoginPass, phone.Do("tap LoginButton"));
            phone.Do("1");

            phone.LogIn(email);
            // A real login shows the upload counter at zero and no demo banner.
            Has("0 " + R.UplData, phone.Text);
            Assert.DoesNotContain(R.DemoVersion, phone.Text);

            // Restarting over the same data skips Login because the account and logged flag are
            // stored.
            phone.Start();
            phone.On<MainPage>();
            Assert.Equal(email, App.Database.GetAccount().Email);
        }

        [Fact]
        public void AStoredAccountTheServiceRefusesAtStartIsLoggedOut()
        {
            string email = Phone.SignUp();
            var phone = new Phone();
            // This stores an app code and device key the service never issued, together with the
            // logged flag. The start-up check is then refused, which sends the app to Login and
            // removes the account.
            App.Database.InsertAccount(new AccountM(email, "NOAPPCODE", "NODEVICEKEY", "", ""));
            App.Database.UpdateSetting(new SettingM(AppConstants.DbSettingKeys[(int)EnumDbSettings.LOGGED], "true"));
            phone.Start();
            phone.On<Login>();
            Assert.Null(App.Database.GetAccount());
        }

        [Fact]
        public void ASecondDeviceLogsInFromTheQrLineTheServiceWrote()
        {
            // The first phone's login makes the service print a QR line for this email.
            Phone.LoggedIn(out string email);
            var second = new Phone();
            second.Do("tap QrCodeLogin");
            // Service.QrLine polls the service's captured output for up to about five seconds,
            // returning the last line containing ";email;".
            second.Do("type \"QR code text\" " + service.QrLine(email));
            second.Do("tap Read");
            second.AcceptTerms();
            second.On<MainPage>();
            Assert.True(LoginFuncs.IsLoggedAccount());
            Assert.Equal(email, App.Database.GetAccount().Email);
        }

        [Fact]
        public void ANewAssessmentShowsItsOutcomeAndOpensRemediesCriticalItemsAndLegend()
        {
            var phone = Phone.LoggedIn(out _);
            // Only question 1 of category A is yes: 1.1 × 1.8 = 1.98, which falls in the 0.01–2.99
            // low band. That band explains both the csri3 text and the LowRisk colour.
            phone.NewAssessment("Silo 4", "ynn", "nnn", "nnnnnnnnnnn", "nnn");
            var page = phone.Text;
            Has("CSRI 1.98", page);
            Has(R.csri3, page);
            Assert.Equal(Color.FromHex(AppConstants.LowRisk), Phone.Label(R.EsitoTitle).TextColor);
            // All four categories are answered, so no "not completed" note appears.
            Assert.DoesNotContain(R.CatNotCompletedTxt, page);

            var remedies = phone.Do("tap " + R.CatSolutionsTxt);
            Has(R.SolutionVoices, remedies);
            Has(R.A1sol, remedies);
            // On the remedies dialog, No leads on to the critical-items dialog, and OK closes it.
            var critical = phone.Do("tap NoBtn");
            Has(R.CriticalVoices, critical);
            Has(R.A1crit, critical);
            phone.Do("tap OkBtn");
            // The warnings entry lists the same critical item.
            Has(R.A1crit, phone.Do("tap \"" + R.CatWarningsTxt + "\""));
            phone.Do("tap OkBtn");

            var legend = phone.Do("tap LegendIco");
            Has(R.InfoLegendVal, legend);
            Has("EsitoLegend.png", legend);
        }

        [Fact]
        public void SaveGoesThroughTheConfirmPageHomeAndTheArchive()
        {
            var phone = Phone.LoggedIn(out _);
            phone.NewAssessment("Sewer Manhole 7", "nnn", "nnn", "nnnnnnnnnnn", "nnn");
            // All answers are no, so the index is 0. Tapping save opens the confirm-details page.
            Has("=== " + R.ConfirmDetails + " ===", phone.Do("tap save.png"));
            phone.Do("tap Tb_AddIco.png");
            phone.Do("type YExpEntry "); // years of experience emptied
            // Confirming returns Home with an upload prompt and a saved toast. The first No
            // declines the upload, so one assessment stays pending.
            var home = phone.Do("tap ConfirmEvalBut");
            Has(R.UploadEval, home);
            Assert.Contains("[toast] " + R.EvalSaved, Setup.Printed);
            phone.Do("tap NoBtn");
            phone.Do("tap NoBtn"); // and no to the useful links
            Has("1 " + R.UplData, phone.Text);

            phone.Do("tap \"" + R.ViewArchive + "\"");
            phone.Do("tap Tb_ShowFilter");
            // Lowercase "manhole" still finds "Sewer Manhole 7", because the archive filter
            // ignores case.
            var found = phone.Do("type SearchBarHistories manhole");
            Has("list listViewHistory: 1 rows", found);
            Has("Sewer Manhole 7", found);
        }

        [Fact]
        public void APhotoTakenOnAQuestionShowsInBothGalleriesAndIsDeleted()
        {
            var phone = Phone.LoggedIn(out _);
            // With no answer strings, only the title and sector are set before the Evaluation
            // page.
            phone.NewAssessment("Tank 2");
            phone.Do("tap \"" + EvalFuncs.CategoriaFromIntToString(0) + "\"");
            phone.Do("tap CameraIco");
            // The photo row is found through its assessment's Guid, and its file lives in this
            // phone's data folder.
            var photo = App.Database.GetPhotosEval(App.Database.GetValutazioniFilter("Tank 2", 0)[0].Guid).Single();
            string file = Path.Combine(phone.Data, photo.Name);
            // Gallery entries are labelled by category name and 1-based question number.
            string where = EvalFuncs.CategoriaFromIntToString(0) + " - " + R.QuestionNum + " 1";

            // This is the gallery opened from the question page. Two backs then return to the
            // Evaluation page and its own gallery.
            var gallery = phone.Do("tap GalleryIco");
            Has(file, gallery);
            Has(where, gallery);
            phone.Do("back");
            phone.Do("back");
            phone.Dismiss(); // the location alert on the Evaluation page

            Has(where, phone.Do("tap GalleryIco"));
            phone.Do("tap DeletePhoto");
            // Confirming the delete returns to the Evaluation page. With no photos left, the
            // gallery icon is gone, along with the file and the row.
            var evaluation = phone.Do("1");
            phone.On<Evaluation>();
            Assert.DoesNotContain("GalleryIco", evaluation);
            Assert.False(File.Exists(file));
            Assert.Empty(App.Database.GetPhotosEval(photo.GuidVal));
        }

        [Fact]
        public void AnAssessmentUploadedFromOneDeviceDownloadsOnAnotherWithPhotosAndAnswers()
        {
            var first = Phone.LoggedIn(out string email);
            // The title carries XML-special characters, so the upload and download round trip must
            // keep them intact.
            first.NewAssessment("Tank & pit <B>");
            first.Do("tap \"" + EvalFuncs.CategoriaFromIntToString(0) + "\"");
            // The first photo is taken on question 1; after one answer, the second is taken on
            // question 2. That gives photo question indexes 0 and 1 below.
            first.Do("tap CameraIco");
            first.Answer("y");
            first.Do("tap CameraIco");
            first.Answer("nn");
            foreach (var (cat, answers) in new[] { (1, "nyn"), (2, "nnnnnnnnnnn"), (3, "nnn") })
            {
                first.Do("tap \"" + EvalFuncs.CategoriaFromIntToString(cat) + "\"");
                first.Answer(answers);
            }
            first.Save();
            // OK accepts the upload prompt after saving, which sends the assessment and leaves
            // nothing pending.
            first.Do("tap OkBtn");
            Assert.Contains("[toast] " + R.EvalSent, Setup.Printed);
            Has("0 " + R.UplData, first.Do("tap NoBtn")); // no to the useful links
            var sent = App.Database.GetValutazioniFilter("pit", 0).Single();
            // Records and photo bytes are read before the second phone starts. Its Start points
            // App.Database at the second phone's folder.
            var photos = App.Database.GetPhotosEval(sent.Guid).Select(p => File.ReadAllBytes(Path.Combine(first.Data, p.Name))).ToList();

            var second = new Phone();
            second.LogIn(email);
            second.Do("tap \"" + R.ViewArchive + "\"");
            // Download from the archive, then confirm; the downloaded title appears in the list.
            second.Do("tap Tb_Dwn");
            Has("Tank & pit <B>", second.Do("tap OkBtn"));
            Assert.Contains("[toast] " + R.EvalSynced, Setup.Printed);
            var got = App.Database.GetValutazioneByGuid(sent.Guid);
            Assert.Equal(EvalFuncs.GetAnswFromEval(sent), EvalFuncs.GetAnswFromEval(got));
            Assert.Equal(sent.Csri, got.Csri);
            var gotPhotos = App.Database.GetPhotosEval(sent.Guid);
            Assert.Equal(new[] { 0, 1 }, gotPhotos.Select(p => p.NumQuest).OrderBy(n => n));
            // The bytes of each downloaded photo are compared with the originals read from the
            // first phone.
            Assert.Equal(photos, gotPhotos.Select(p => File.ReadAllBytes(Path.Combine(second.Data, p.Name))));

            // The downloaded assessment shows the same index, formatted to two decimals.
            Has("CSRI " + sent.Csri.ToString("0.00"), second.Do("tap \"Tank & pit <B>\""));
            Has(R.QuestionNum + " 1", second.Do("tap GalleryIco"));
            Has(R.QuestionNum + " 2", second.Do("swipe 3 left"));
        }

        [Fact]
        public void WithTheServiceStoppedAStoredAccountReachesHomeAndAnUploadIsNotSent()
        {
            var phone = Phone.LoggedIn(out _);
            // A saved, unsent, non-case-study assessment is what the upload offers. This makes one
            // pending item without going through the pages.
            var eval = new ValutazioneM("Pit 9", 0) { DataSalvataggio = DateTime.UtcNow };
            App.Database.InsertValutazione(eval);
            // The service is killed. Restarting it loses its accounts, but later tests sign up new
            // ones.
            service.Stop();
            try
            {
                // The start-up check cannot reach the service, yet the stored account still lands
                // on Home.
                phone.Start();
                phone.On<MainPage>();
                phone.AcceptTerms();
                phone.Do("tap \"" + R.UplData + "\"");
                // The failed upload toasts "not sent", and the pending counter stays at 1.
                Assert.Contains("[toast] " + R.EvalNotSent, Setup.Printed);
                Has("1 " + R.UplData, phone.Text);
            }
            finally
            {
                // Restarting in finally keeps the service running for the rest of the collection
                // even when an assertion fails.
                service.Start();
            }
        }

        [Fact]
        public void TheArchiveKeepsAnAssessmentSavedOnTheChosenStartDay()
        {
            var phone = Phone.LoggedIn(out _);
            // Both assessments are saved at midday local time: one on the chosen start day, one
            // the day before. The DPBegin date set to that day keeps the first and drops the
            // second.
            var day = DateTime.Today.AddDays(-3);
            App.Database.InsertValutazione(new ValutazioneM("Hold 3", 3) { DataSalvataggio = day.AddHours(12).ToUniversalTime() });
            App.Database.InsertValutazione(new ValutazioneM("Hold 4", 3) { DataSalvataggio = day.AddDays(-1).AddHours(12).ToUniversalTime() });
            phone.Do("tap \"" + R.ViewArchive + "\"");
            phone.Do("tap Tb_ShowFilter");
            var list = phone.Do("date DPBegin " + day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            Has("Hold 3", list);
            Assert.DoesNotContain("Hold 4", list);
        }

        [Fact]
        public void ItalianShowsItalianTextsAndLogoutReturnsToLoginThenTheDemo()
        {
            var phone = Phone.LoggedIn(out _);
            var italian = new CultureInfo("it-IT");
            // This reads a resource key in it-IT, whatever the current culture is.
            string It(string key) => R.ResourceManager.GetString(key, italian);
            phone.Do("tap SettingsIcon");
            phone.Do("tap \"" + R.Config + "\"");
            // Choosing index 1 returns to Home without the terms popup, now showing Italian texts.
            var home = phone.Do("pick LanguagePicker 1");
            Assert.DoesNotContain("DiscAccept", home);
            Has(It("NewEvaluation"), home);
            // This guards that the Italian and English texts differ, so the check above proves a
            // change of language.
            Assert.NotEqual(It("NewEvaluation"), R.ResourceManager.GetString("NewEvaluation", new CultureInfo("en-US")));

            phone.Do("tap SettingsIcon");
            Has(It("LogoutMex"), phone.Do("tap LogoutLbl"));
            // "1" confirms the logout: Login is shown in Italian and no account remains logged.
            var login = phone.Do("1");
            phone.On<Login>();
            Has(It("LoginMessage"), login);
            Assert.False(LoginFuncs.IsLoggedAccount());

            phone.Do("tap DemoButton");
            phone.AcceptTerms();
            // The language choice survives logout into demo mode.
            Has(It("DemoVersion"), phone.Text);
        }

        [Fact]
        public void EachUsefulLinkOpensItsAddress()
        {
            var phone = new Phone();
            phone.Do("tap DemoButton");
            phone.AcceptTerms();
            phone.Do("tap \"" + R.UsefuLinks + "\"");
            var titles = new[] { R.Read1, R.Read2, R.Read3, R.Read4 };
            // Titles and AppConstants.UsefulLinks are paired by index. EndsWith checks that the
            // last printed line is the browser opening this link's address.
            for (int i = 0; i < 4; i++)
            {
                phone.Do("tap \"" + titles[i] + "\"");
                Assert.EndsWith("[browser] opens " + AppConstants.UsefulLinks[i] + Environment.NewLine, Setup.Printed);
            }
        }
    }
}
