using Xamarin.Forms;

namespace AmbientiConfinati.CustomEffects
{
    /// <summary>
    /// Adds a clear button to an Entry. The id is the one the Android head exports
    /// (ResolutionGroupName "AmbientiConfinati.Effects" + "ClearEffect"); where no platform exports
    /// it, the effect does nothing.
    /// </summary>
    public class ClearEntryEffect : RoutingEffect
    {
        public ClearEntryEffect() : base("AmbientiConfinati.Effects.ClearEffect")
        {
        }
    }
}
