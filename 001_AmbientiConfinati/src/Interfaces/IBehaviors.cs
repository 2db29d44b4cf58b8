/*
 * Declares a one-method contract, CloseApp, which takes no arguments and returns nothing.
 */
using Xamarin.Forms;

namespace AmbientiConfinati.Interfaces
{
    public interface IBehaviors
    {
        void CloseApp();
    }
}
