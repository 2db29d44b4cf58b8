/*
 * Closes the app by killing its own Android process outright.
 */
using AmbientiConfinati.Interfaces;

namespace AmbientiConfinati.Droid.Servizi
{
    public class GeneralBehaviors : IBehaviors
    {

        public void CloseApp()
        {
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

    }
}
