using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Belnono.UI.Common.Effects
{
    /// <summary>
    /// The resolution name must match the platform registration, built here as
    /// "Belnono.DisableElevationShadowEffect".
    /// </summary>
    public class DisableElevationShadowEffect : RoutingEffect
    {
        /// <summary>
        /// Preserve keeps the constructor from being linked away, since it is reached only
        /// indirectly.
        /// </summary>
        [Preserve]
        public DisableElevationShadowEffect()
            : base($"{nameof(Belnono)}.{nameof(DisableElevationShadowEffect)}")
        { }
    }
}
