using System;
using Android.App;
using Android.OS;
using Android.Runtime;

namespace AmbientiConfinati.Droid
{
    /// <summary>
    /// The process-wide application object; it follows the activities' lifecycle so platform
    /// services can reach the activity on screen.
    /// </summary>
    [Application]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        #region Properties

        /// <summary>
        /// The activity most recently created, started or resumed; FileHandlerDroid starts
        /// viewers and shows toasts from it, ClearEntryEffect asks it for the keyboard service.
        /// </summary>
        public static Activity ActivityContext { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Called by the runtime when Android creates the application object.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Registers for the activity callbacks before any activity is created.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            RegisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            ActivityContext = activity;
        }

        public void OnActivityStarted(Activity activity)
        {
            ActivityContext = activity;
        }

        public void OnActivityResumed(Activity activity)
        {
            ActivityContext = activity;
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        #endregion
    }
}
