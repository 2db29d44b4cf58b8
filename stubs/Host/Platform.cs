// Stand-in for Android's side of Xamarin.Forms (Forms.Init, the UI thread's looper, the device
// information and the platform services the app asks DependencyService for): one main thread runs
// the BeginInvokeOnMainThread work and the StartTimer ticks in order, an address to open is written
// out, and CloseApp ends the program.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AmbientiConfinati.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>
    /// What Forms.Init and the activity do on a phone: sets Device.PlatformServices and
    /// Device.Info, registers the platform services, and owns the main thread.
    /// </summary>
    public static class HostPlatform
    {
        #region Properties

        /// <summary>
        /// The UI thread's queue; whoever pumps it (the program's loop, a test) is the main thread.
        /// </summary>
        public static MainLoop MainThread { get; } = new MainLoop();

        /// <summary>
        /// Set when the app closed itself (IBehaviors.CloseApp, Device quit); the program ends then.
        /// </summary>
        public static bool IsClosed { get; set; }

        #endregion

        #region Init

        static bool initialized;

        /// <summary>
        /// Makes the calling thread the main thread; the rest runs once, so tests may call it for
        /// every app they boot.
        /// </summary>
        public static void Init()
        {
            MainThread.MakeCurrent();
            IsClosed = false;
            if (initialized)
                return;
            initialized = true;

            Device.PlatformServices = new PlatformServices();
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IBehaviors, Behaviors>();

            // Binding failures and other warnings Xamarin.Forms logs, as a device log would show.
            Log.Listeners.Add(new DelegateLogListener((category, message) => Console.Error.WriteLine("[log] " + category + ": " + message)));
        }

        #endregion
    }

    /// <summary>
    /// The UI thread's looper: posted work runs in order, timers run when due, and while it runs
    /// it is the SynchronizationContext, so awaits in event handlers come back to it.
    /// </summary>
    public sealed class MainLoop : SynchronizationContext
    {
        #region Fields

        readonly object gate = new object();
        readonly Queue<Action> work = new Queue<Action>();
        readonly List<Timer> timers = new List<Timer>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        int threadId = -1;
        long lastPost;
        int httpInFlight;

        class Timer
        {
            public TimeSpan Due;
            public TimeSpan Interval;
            public Func<bool> Tick;
        }

        #endregion

        #region Constructor

        public MainLoop()
        {
            // Web calls in flight keep the loop from counting as idle (see RunUntilIdle).
            ActivitySource.AddActivityListener(new ActivityListener
            {
                ShouldListenTo = source => source.Name == "System.Net.Http",
                Sample = (ref ActivityCreationOptions<ActivityContext> options) => ActivitySamplingResult.AllData,
                ActivityStarted = activity => Interlocked.Increment(ref httpInFlight),
                ActivityStopped = activity => { Interlocked.Decrement(ref httpInFlight); Touch(); }
            });
        }

        #endregion

        #region Properties

        public bool IsCurrent => Thread.CurrentThread.ManagedThreadId == threadId;

        #endregion

        #region Posting

        /// <summary>
        /// Makes the calling thread the main thread (BeginInvokeOnMainThread still queues).
        /// </summary>
        public void MakeCurrent()
        {
            threadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Runs an action as main-thread work on the calling thread: awaits inside it come back
        /// to this loop. The caller's SynchronizationContext is restored afterwards (a test's own
        /// context stays in place).
        /// </summary>
        public void Do(Action action)
        {
            var previous = Current;
            MakeCurrent();
            SetSynchronizationContext(this);
            try
            {
                action();
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }

        public void Post(Action action)
        {
            lock (gate)
            {
                work.Enqueue(action);
                lastPost = clock.Elapsed.Ticks;
                Monitor.PulseAll(gate);
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { d(state); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public void StartTimer(TimeSpan interval, Func<bool> tick)
        {
            lock (gate)
            {
                timers.Add(new Timer { Due = clock.Elapsed + interval, Interval = interval, Tick = tick });
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>
        /// Wakes a waiting loop without giving it work (e.g. a line of input arrived).
        /// </summary>
        public void Touch()
        {
            lock (gate)
            {
                lastPost = clock.Elapsed.Ticks;
                Monitor.PulseAll(gate);
            }
        }

        #endregion

        #region Running

        /// <summary>
        /// Runs posted work and due timers until nothing has been posted for settle (200 ms by
        /// default) and no web call is in flight, giving background tasks time to post back; at
        /// most max (30 s). Timers not yet due stay pending (a 1.5 s timer needs a wait).
        /// </summary>
        public void RunUntilIdle(TimeSpan? settle = null, TimeSpan? max = null)
        {
            var quiet = settle ?? TimeSpan.FromMilliseconds(200);
            var end = clock.Elapsed + (max ?? TimeSpan.FromSeconds(30));
            Touch();
            Pump(() =>
            {
                var sincePost = clock.Elapsed - TimeSpan.FromTicks(Interlocked.Read(ref lastPost));
                if (clock.Elapsed >= end)
                    return TimeSpan.Zero;
                if (Volatile.Read(ref httpInFlight) > 0)
                    return TimeSpan.FromMilliseconds(50);
                return quiet - sincePost;
            });
        }

        /// <summary>
        /// Runs the main thread for the given time, as the phone would while the user waits.
        /// </summary>
        public void Run(TimeSpan duration)
        {
            var end = clock.Elapsed + duration;
            Pump(() => end - clock.Elapsed);
        }

        /// <summary>
        /// Runs the main thread until done() holds (checked whenever it wakes).
        /// </summary>
        public void RunUntil(Func<bool> done)
        {
            Pump(() => done() ? TimeSpan.Zero : TimeSpan.FromMilliseconds(100));
        }

        /// <summary>
        /// The loop: remaining() says how long it may still wait for work; zero or less ends it.
        /// An exception from app code ends the loop and is thrown to the caller, as a crash.
        /// </summary>
        void Pump(Func<TimeSpan> remaining)
        {
            Do(() =>
            {
                while (!HostPlatform.IsClosed)
                {
                    Action next = null;
                    lock (gate)
                    {
                        if (work.Count > 0)
                        {
                            next = work.Dequeue();
                        }
                        else
                        {
                            var now = clock.Elapsed;
                            var timer = timers.Where(t => t.Due <= now).OrderBy(t => t.Due).FirstOrDefault();
                            if (timer != null)
                            {
                                timers.Remove(timer);
                                next = () =>
                                {
                                    if (timer.Tick())
                                    {
                                        timer.Due = clock.Elapsed + timer.Interval;
                                        lock (gate) timers.Add(timer);
                                    }
                                };
                            }
                            else
                            {
                                var wait = remaining();
                                if (wait <= TimeSpan.Zero)
                                    return;
                                foreach (var t in timers)
                                {
                                    if (t.Due - now < wait)
                                        wait = t.Due - now;
                                }
                                Monitor.Wait(gate, wait < TimeSpan.FromMilliseconds(1) ? TimeSpan.FromMilliseconds(1) : wait);
                            }
                        }
                    }
                    next?.Invoke();
                }
            });
        }

        #endregion
    }

    /// <summary>
    /// Device.PlatformServices as the Android platform provides it, on the host's main thread.
    /// </summary>
    public class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => !HostPlatform.MainThread.IsCurrent;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            HostPlatform.MainThread.Post(action);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            HostPlatform.MainThread.StartTimer(interval, callback);
        }

        /// <summary>
        /// The phone would start the browser; here the address is written out.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine("[browser] opens " + uri);
        }

        public Ticker CreateTicker()
        {
            return new HostTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return Convert.ToHexString(bytes).ToLowerInvariant();
            }
        }

        /// <summary>
        /// Android's sizes in scaled pixels for the named font sizes.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 14;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return await http.GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("No isolated storage on the host.");
        }

        public void QuitApplication()
        {
            HostPlatform.IsClosed = true;
        }

        /// <summary>
        /// Nothing is measured here: every view asks for a zero size.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(Size.Zero);
        }
    }

    /// <summary>
    /// A phone's screen (a 1080 x 1920 display at 2.625 pixels per unit), upright.
    /// </summary>
    public class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);

        public override double ScalingFactor => 2.625;
    }

    /// <summary>
    /// The platform's system styles; none are used by the app, so the dictionary is empty.
    /// </summary>
    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// The Android head's GeneralBehaviors: closing the app ends the program.
    /// </summary>
    public class Behaviors : IBehaviors
    {
        public void CloseApp()
        {
            Console.WriteLine("[app] closed");
            HostPlatform.IsClosed = true;
        }
    }

    /// <summary>
    /// The animation clock: while enabled it signals every 16 ms from the main thread.
    /// </summary>
    class HostTicker : Ticker
    {
        bool enabled;

        protected override void EnableTimer()
        {
            enabled = true;
            HostPlatform.MainThread.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (enabled)
                    SendSignals(16);
                return enabled;
            });
        }

        protected override void DisableTimer()
        {
            enabled = false;
        }
    }
}
