// Test harness: the app booted on the host stand-in (stubs/Host) over its own data folder, driven
// by the host's touch commands, and the web service stand-in (stubs/Server) run as a child process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using AmbientiConfinati.Data;
using AmbientiConfinati.Funcs;
using AmbientiConfinati.Messages;
using Host;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AmbientiConfinati.Tests
{
    /// <summary>
    /// Runs before anything reads AppConstants: the service address on a free local port, an
    /// English device, and standard output (toasts, opened addresses) kept for the tests.
    /// </summary>
    static class Setup
    {
        static readonly StringWriter printed = new StringWriter();
        static readonly TextWriter output = TextWriter.Synchronized(printed);

        [ModuleInitializer]
        internal static void Init()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("AMBIENTI_API_URL", "http://127.0.0.1:" + port);
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
            Console.SetOut(output);
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                if (Directory.Exists(Folders))
                    Directory.Delete(Folders, true);
            };
        }

        /// <summary>The phones' data folders of this run, deleted at its end.</summary>
        public static readonly string Folders = Path.Combine(Path.GetTempPath(), "ac-tests-" + Environment.ProcessId);

        /// <summary>What the app wrote since the last Forget.</summary>
        public static string Printed
        {
            get { lock (output) return printed.ToString(); }
        }

        public static void Forget()
        {
            lock (output) printed.GetStringBuilder().Clear();
        }
    }

    /// <summary>
    /// The web service stand-in on AppConstants.ServiceAddress; it can be stopped and started
    /// again (its accounts are then gone).
    /// </summary>
    public sealed class Service : IDisposable
    {
        readonly List<string> lines = new List<string>();
        Process process;

        public Service()
        {
            Start();
        }

        public void Start()
        {
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Server.dll"));
            info.ArgumentList.Add("--urls");
            info.ArgumentList.Add(AppConstants.ServiceAddress);
            var ready = new ManualResetEventSlim();
            process = new Process { StartInfo = info };
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null)
                    return;
                lock (lines) lines.Add(e.Data);
                if (e.Data.Contains("Now listening on"))
                    ready.Set();
            };
            process.Start();
            process.BeginOutputReadLine();
            if (!ready.Wait(TimeSpan.FromSeconds(60)))
                throw new InvalidOperationException("the service stand-in did not start");
            // The app's client builds its handler chain on a thread-pool hop at its first call,
            // which the host's idle check can't see: a first call here keeps it out of the pages.
            Web_utils.API_Request("<serequest/>").GetAwaiter().GetResult();
        }

        public void Stop()
        {
            process.Kill(true);
            process.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>The last QR line (kdev;email;capp) the service wrote for the email.</summary>
        public string QrLine(string email)
        {
            for (int i = 0; i < 50; i++)
            {
                lock (lines)
                {
                    var line = lines.LastOrDefault(l => l.Contains(";" + email + ";"));
                    if (line != null)
                        return line.Trim();
                }
                Thread.Sleep(100);
            }
            throw new InvalidOperationException("no QR line for " + email);
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<Service>
    {
    }

    /// <summary>
    /// One phone: the app started over its data folder (local application data), shown on the
    /// host's screen. Only one app runs at a time, as the Xamarin.Forms statics allow.
    /// </summary>
    public sealed class Phone
    {
        public const string Password = "Confined1";
        static App app;
        static Host.Screen screen;

        public string Data { get; }

        public Phone(string data = null)
        {
            Data = data ?? NewFolder();
            Start();
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Setup.Folders, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Points local application data at the folder and makes App open a new store there on
        /// its next access.
        /// </summary>
        public static void UseStore(string folder)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            var field = typeof(App).GetField("database", BindingFlags.NonPublic | BindingFlags.Static);
            if (field.GetValue(null) is ManageDB db)
                ((IDisposable)typeof(ManageDB).GetField("database", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(db)).Dispose();
            field.SetValue(null, null);
        }

        /// <summary>Starts the app (again) over this phone's data, as the launcher icon does.</summary>
        public void Start()
        {
            if (app != null)
            {
                MessagingCenter.Unsubscribe<UserLogged>(app, "");
                MessagingCenter.Unsubscribe<LanguageChanged>(app, "");
                screen.Dispose();
            }
            PopupNavigation.Instance.PopAllAsync();
            UseStore(Data);
            HostPlatform.Init();
            HostPlatform.MainThread.Do(() => app = new App());
            screen = new Host.Screen(new StringWriter());
            screen.Sync();
            app.SendStart();
            Settle();
        }

        /// <summary>The shown page as the host prints it, with any open dialog.</summary>
        public string Text => screen.Render();

        public static Page Page => Host.Screen.ShownPage;

        /// <summary>Asserts the page under the popups is a T, showing the screen if not.</summary>
        public void On<T>()
        {
            Assert.True(Host.Screen.BasePage is T, "expected " + typeof(T).Name + ", the screen is:\n" + Text);
        }

        public bool Dialog => screen.DialogTitles.Count > 0;

        /// <summary>One host command (tap, type, pick, back, a dialog's answer…), then the screen.</summary>
        public string Do(string command)
        {
            screen.Execute(command);
            Settle();
            return Text;
        }

        /// <summary>
        /// Runs the main thread until it is idle and, while the loading page shows (the start-up
        /// check, an upload, a download: background tasks the idle check can't see), until it goes.
        /// </summary>
        void Settle()
        {
            var until = DateTime.UtcNow.AddSeconds(30);
            screen.Settle();
            while (Host.Screen.BasePage is Views.LoadingPage && DateTime.UtcNow < until)
            {
                HostPlatform.MainThread.Run(TimeSpan.FromMilliseconds(50));
                screen.Settle();
            }
        }

        /// <summary>Answers the open dialogs with their first button.</summary>
        public void Dismiss()
        {
            while (Dialog)
                Do("1");
        }

        /// <summary>
        /// Answers the shown category's questions in order ('y' or 'n') with the Yes and No
        /// buttons, letting their 1.5 s lock pass at once, then dismisses what pops up (the
        /// pick-up warning, the location alert back on the Evaluation page).
        /// </summary>
        public void Answer(string answers)
        {
            foreach (char answer in answers)
            {
                foreach (var timer in (IEnumerable)typeof(MainLoop).GetField("timers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(HostPlatform.MainThread))
                    timer.GetType().GetField("Due").SetValue(timer, TimeSpan.Zero);
                Quick();
                screen.Execute(answer == 'y' ? "tap YesBtn" : "tap NoBtn");
                Quick();
                while (Dialog)
                {
                    screen.Execute("1");
                    Quick();
                }
            }
        }

        /// <summary>Settles main-thread work only (no background task is waited for).</summary>
        void Quick()
        {
            do
                HostPlatform.MainThread.RunUntilIdle(TimeSpan.FromMilliseconds(10));
            while (screen.Sync());
        }

        /// <summary>Accepts the terms popup Home shows after each login.</summary>
        public void AcceptTerms()
        {
            Do("toggle DiscAccept");
            Do("tap OkBtn");
        }

        public static string NewEmail()
        {
            return "u" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";
        }

        /// <summary>A new account on the service, signed up with the app's own request.</summary>
        public static string SignUp()
        {
            string email = NewEmail();
            string reply = Web_utils.API_Request(XmlFuncs.Xml_register(AppConstants.RegisterAct, "Ada", "Rossi", "ACME", "RSSDAA80A01H501U",
                                                                       email, Password, "C1", "01234567890")).GetAwaiter().GetResult();
            Assert.Contains("<errvalue>0</errvalue>", reply);
            return email;
        }

        /// <summary>Logs in on the Login page and accepts the terms on Home.</summary>
        public void LogIn(string email)
        {
            Do("type Username " + email);
            Do("type Password " + Password);
            Do("tap LoginButton");
            AcceptTerms();
            On<Views.MainPage>();
        }

        /// <summary>A phone logged in to a new account.</summary>
        public static Phone LoggedIn(out string email)
        {
            email = SignUp();
            var phone = new Phone();
            phone.LogIn(email);
            return phone;
        }

        /// <summary>
        /// From Home: a new assessment, then each category opened from the Evaluation page and
        /// answered (one string of 'y'/'n' per category).
        /// </summary>
        public void NewAssessment(string title, params string[] answers)
        {
            Do("tap \"" + Resources.Dizionario.Dictionary.NewEvaluation + "\"");
            Do("type TitleValEntry " + title);
            Do("pick SettorePicker 3");
            Do("tap StartEvalBut");
            Dismiss();
            for (int cat = 0; cat < answers.Length; cat++)
            {
                Do("tap \"" + EvalFuncs.CategoriaFromIntToString(cat) + "\"");
                Answer(answers[cat]);
            }
        }

        /// <summary>Saves the complete assessment through its confirm page, back to Home.</summary>
        public void Save()
        {
            Do("tap save.png");
            Do("tap ConfirmEvalBut");
        }

        /// <summary>The label showing the text on the shown page.</summary>
        public static Label Label(string text)
        {
            IEnumerable<Element> All(Element e) => new[] { e }.Concat(e.LogicalChildren.SelectMany(All));
            return All(Page).OfType<Label>().Single(l => l.Text == text);
        }
    }
}
