// The rules the jobs rest on: the risk index and its bands, the critical items and remedies, the
// checks before sign-up, the store's queries, the demo login state and the service's refusals.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using AmbientiConfinati.Data;
using AmbientiConfinati.Funcs;
using AmbientiConfinati.Model;
using Xunit;
using R = AmbientiConfinati.Resources.Dizionario.Dictionary;

namespace AmbientiConfinati.Tests
{
    /// <summary>
    /// This class has no collection but still never runs alongside others, since parallelization is
    /// off. Each test gets a new store in a new folder from the constructor; no app is started.
    /// </summary>
    public class RuleTests
    {
        public RuleTests()
        {
            // Resource lookups compare against English texts whatever culture the machine has.
            R.Culture = new CultureInfo("en-US");
            Phone.UseStore(Phone.NewFolder());
            // The new store needs its tables before any insert or query.
            App.Database.InitDB();
        }

        /// <summary>
        /// An assessment from its answers, category by category separated by '|': y yes, n no,
        /// - not answered.
        /// </summary>
        static ValutazioneM Eval(string answers, int precompilata = 0)
        {
            // The eval parameter must have at least four '|' parts. Each character is written, in
            // order, to the property named by AppConstants.QuestionsOrder: 'y' gives 1, 'n' gives
            // 0, and anything else gives -1. For example, "yn-" sets 1, 0, -1.
            var eval = new ValutazioneM("t", 0) { Precompilata = precompilata };
            var cats = answers.Split('|');
            for (int cat = 0; cat < 4; cat++)
                for (int q = 0; q < cats[cat].Length; q++)
                    typeof(ValutazioneM).GetProperty(AppConstants.QuestionsOrder[cat][q]).SetValue(eval, cats[cat][q] == 'y' ? 1 : cats[cat][q] == 'n' ? 0 : -1);
            return eval;
        }

        /// <summary>
        /// The pairs follow from the notes. "nyy" in A: (0.3 + 0.3) × 1.8 = 1.08. "nyn" in D: (1.1
        /// + 0.3) × 5 = 7, while "-yn" in D: 0.3 × 5 = 1.5. Likewise in C, 1.4 × 2 = 2.8 and 0.3 ×
        /// 2 = 0.6.
        /// </summary>
        [Theory]
        [InlineData("ynn|nnn|nnnnnnnnnnn|nnn", 1.98)]   // question 1 weighs 1.1, A counts 1.8
        [InlineData("nyy|nnn|nnnnnnnnnnn|nnn", 1.08)]   // the others 0.3
        [InlineData("nnn|ynn|nnnnnnnnnnn|nnn", 3.3)]    // B counts 3
        [InlineData("nnn|nnn|ynnnnnnnnnn|nnn", 2.2)]    // C counts 2 once C1 is yes
        [InlineData("nnn|nnn|nnnynnnyyny|nnn", 0)]      // C4, C8, C9, C11 alone don't raise the C flag
        [InlineData("nnn|nnn|nynnnnnnnnn|nnn", 2.8)]    // C1 answered no adds 1.1 once a flag question is yes
        [InlineData("nnn|nnn|-ynnnnnnnnn|nnn", 0.6)]    // ...but not when C1 is unanswered
        [InlineData("nnn|nnn|nnnnnnnnnnn|nyn", 7)]      // D counts 5, D1 answered no adds 1.1
        [InlineData("nnn|nnn|nnnnnnnnnnn|-yn", 1.5)]
        [InlineData("yyy|yyy|yyyyyyyyyyy|yyy", 24.86)]
        public void TheRiskIndexWeighsTheAnswers(string answers, double csri)
        {
            // Comparing to six decimals absorbs floating-point rounding in the weighted sums.
            Assert.Equal(csri, EvalFuncs.CSRI_Calc(Eval(answers)), 6);
        }

        [Fact]
        public void ColourAndOutcomeFollowTheSameBandsToTheirEdges()
        {
            // Each band is tried at its lower and upper edge. -1 and 25.01 lie outside every band
            // and give an empty colour and outcome.
            var bands = new (double Csri, string Colour, string Key)[]
            {
                (-1, "", null), (0, AppConstants.NoRisk, "csri0"), (0.01, AppConstants.LowRisk, "csri3"), (2.99, AppConstants.LowRisk, "csri3"),
                (3, AppConstants.MediumRisk, "csri8"), (7.99, AppConstants.MediumRisk, "csri8"), (8, AppConstants.HighRisk, "csri15"),
                (14.99, AppConstants.HighRisk, "csri15"), (15, AppConstants.OverHighRisk, "csri25"), (25, AppConstants.OverHighRisk, "csri25"), (25.01, "", null)
            };
            foreach (var band in bands)
            {
                // Marking the eval as a case study makes the outcome show without activation. Csri
                // is set on the eval because GetCSRI_Eval reads it from there.
                var eval = Eval("nnn|nnn|nnnnnnnnnnn|nnn", 1);
                eval.Csri = band.Csri;
                Assert.Equal(band.Colour, EvalFuncs.GetCSRI_Color(band.Csri));
                Assert.Equal(band.Key == null ? "" : R.ResourceManager.GetString(band.Key, R.Culture), EvalFuncs.GetCSRI_Eval(eval));
            }
            // The user's own assessment shows its outcome only once the app is activated.
            Assert.Equal(R.NotLoggedEval, EvalFuncs.GetCSRI_Eval(Eval("nnn|nnn|nnnnnnnnnnn|nnn")));
        }

        [Fact]
        public void CriticalItemsHaveTheirHeaderOnceAndRemediesAddThePickUpWarning()
        {
            var eval = Eval("yny|ynn|nnynnnnnnnn|nnn");
            // Category A answered "yny" gives the header once, then A1 and A3, each followed by a
            // blank line.
            Assert.Equal(R.Acrit + "\n\n- " + R.A1crit + "\n\n- " + R.A3crit + "\n\n", EvalFuncs.CheckDanger(0, eval));
            // Remedies list each yes answer's remedy, then the pick-up warning. Category D, all
            // no, gives empty text.
            Assert.Equal("- " + R.B1sol + "\n\n- " + R.WarnPickUp + "\n\n", EvalFuncs.GetWarnings(1, eval));
            Assert.Equal("- " + R.C3sol + "\n\n- " + R.WarnPickUp + "\n\n", EvalFuncs.GetWarnings(2, eval));
            Assert.Equal("", EvalFuncs.CheckDanger(3, eval));
            Assert.Equal("", EvalFuncs.GetWarnings(3, eval));
            // With true as the third argument, both texts come back empty even for a category that
            // has yes answers.
            Assert.Equal("", EvalFuncs.CheckDanger(0, eval, true));
            Assert.Equal("", EvalFuncs.GetWarnings(0, eval, true));
        }

        [Fact]
        public void ACategoryIsAnsweredOnlyWhenEachOfItsQuestionsIs()
        {
            var eval = Eval("yny|nn-|nnnnnnnnnnn|nnn");
            Assert.True(EvalFuncs.CheckAnsws(0, AppConstants.n_dom_a, eval));
            // One unanswered question in B fails the check. A count of zero questions also counts
            // as unanswered.
            Assert.False(EvalFuncs.CheckAnsws(1, AppConstants.n_dom_b, eval));
            Assert.False(EvalFuncs.CheckAnsws(0, 0, eval));
        }

        [Fact]
        public void SignUpChecksTheWholeEmailTheButtonsItsShapeAndThePasswordItsRule()
        {
            foreach (var email in new[] { "ada.rossi@mail.example.it", "a+b@x-y.com" })
                Assert.True(Web_utils.ValidateEmail(email), email);
            // The full check rejects a missing top-level domain, a leading hyphen in the domain, a
            // one-letter ending, a space, a leading dot and a double dot.
            foreach (var email in new[] { "ada@example", "ada@-x.com", "ada@x.c", "ada rossi@x.com", ".ada@x.com", "ada@x..com" })
                Assert.False(Web_utils.ValidateEmail(email), email);

            Assert.True(Web_utils.ValidateEmail_Simple("a@b.c"));
            // The simple check only tests the basic shape: no dot after @, a space, or two @ signs
            // all fail.
            foreach (var email in new[] { "a@b", "a b@c.d", "a@@b.c" })
                Assert.False(Web_utils.ValidateEmail_Simple(email), email);

            Assert.True(Web_utils.ValidatePsw("abcdefg1"));
            // The password check rejects seven characters, a password with no digit, and one with
            // no letter.
            foreach (var psw in new[] { "abcdef1", "abcdefgh", "12345678" })
                Assert.False(Web_utils.ValidatePsw(psw), psw);
        }

        [Fact]
        public void TheArchiveFilterIgnoresCaseListsNewestFirstAndKeepsCaseStudiesApart()
        {
            var day = new DateTime(2024, 5, 10, 12, 0, 0, DateTimeKind.Utc);
            App.Database.InsertValutazione(new ValutazioneM("old TANK", 0) { DataSalvataggio = day });
            App.Database.InsertValutazione(new ValutazioneM("Tank north", 0) { DataSalvataggio = day.AddDays(2) });
            App.Database.InsertValutazione(new ValutazioneM("Silo", 0) { DataSalvataggio = day.AddDays(1) });
            App.Database.InsertValutazione(new ValutazioneM("Vasca ÈLITE", 0) { DataSalvataggio = day });
            App.Database.InsertValutazione(new ValutazioneM("Tank study", 0) { Precompilata = 1 });

            // "Tank north" is saved two days later, so it comes first. "Silo" does not match, and
            // the case study is left out of the 0 list.
            Assert.Equal(new[] { "Tank north", "old TANK" }, App.Database.GetValutazioniFilter("tank", 0).Select(v => v.Titolo));
            // Case is ignored beyond ASCII too: "èlite" finds "ÈLITE".
            Assert.Equal(new[] { "Vasca ÈLITE" }, App.Database.GetValutazioniFilter("èlite", 0).Select(v => v.Titolo));
            // Contains is used because the 1 list may hold other case studies as well.
            Assert.Contains("Tank study", App.Database.GetValutazioniFilter("TANK", 1).Select(v => v.Titolo));
        }

        [Fact]
        public void OnlySavedUnsentOwnAssessmentsAreOfferedForUpload()
        {
            App.Database.InsertValutazione(new ValutazioneM("saved", 0) { DataSalvataggio = DateTime.UtcNow });
            App.Database.InsertValutazione(new ValutazioneM("sent", 0) { DataSalvataggio = DateTime.UtcNow, Synced = 1 });
            App.Database.InsertValutazione(new ValutazioneM("never saved", 0));
            App.Database.InsertValutazione(new ValutazioneM("study", 0) { DataSalvataggio = DateTime.UtcNow, Precompilata = 1 });
            // Already synced, never saved and case-study assessments are all excluded.
            Assert.Equal(new[] { "saved" }, App.Database.GetNotSyncedEvals().Select(v => v.Titolo));
        }

        [Fact]
        public void AnAssessmentsPhotosAreAllOfItsOwnOrThoseOfOneCategory()
        {
            foreach (var (guid, cat) in new[] { ("g1", 0), ("g1", 1), ("g1", 1), ("g2", 1) })
                App.Database.InsertFoto(new FotoM("f.jpg", cat, 0, guid, ""));
            // Assessment g1 has three photos in all, two of them in category 1. The g2 photo is
            // never counted.
            Assert.Equal(3, App.Database.GetPhotosEval("g1", FileDestinations.Internal).Count);
            Assert.Equal(2, App.Database.GetPhotosEval("g1", 1).Count);
            Assert.Single(App.Database.GetPhotosCat("g1", 0));
        }

        [Fact]
        public void DemoModeIsNotALoggedAccount()
        {
            // A logged flag with no stored account is not a logged account.
            App.Database.UpdateSetting(new SettingM(AppConstants.DbSettingKeys[(int)EnumDbSettings.LOGGED], "true"));
            Assert.False(LoginFuncs.IsLoggedAccount());
        }
    }

    [Collection("app")]
    public class ServiceTests
    {
        public ServiceTests(Service service)
        {
        }

        static string Error(string request)
        {
            // Error returns the errvalue text of the reply, or an empty string when the reply has
            // none.
            string reply = Web_utils.API_Request(request).GetAwaiter().GetResult();
            return Regex.Match(reply, "<errvalue>(.*?)</errvalue>").Groups[1].Value;
        }

        [Fact]
        public void TheServiceRefusesAnUnknownEmailAWrongAppCodeAndWhatItCantRead()
        {
            string email = Phone.SignUp();
            Assert.Equal("-1", Error(XmlFuncs.Xml_basic("nobody@example.com", Phone.Password, "lp", "", "d")));
            // A valid login returns a result element carrying kdev and capp, which are reused in
            // the requests below.
            var result = XDocument.Parse(Web_utils.API_Request(XmlFuncs.Xml_basic(email, Phone.Password, "lp", "", "d")).GetAwaiter().GetResult()).Root.Element("result");
            Assert.Equal("-2", Error(XmlFuncs.Xml_basic(email, "WRONG", "l", (string)result.Element("kdev"), "d")));
            // Both a reply that is not XML at all and a well-formed request carrying x where lp or
            // l stood get -4.
            Assert.Equal("-4", Error("not xml"));
            Assert.Equal("-4", Error(XmlFuncs.Xml_basic(email, (string)result.Element("capp"), "x", (string)result.Element("kdev"), "d")));
        }
    }
}
