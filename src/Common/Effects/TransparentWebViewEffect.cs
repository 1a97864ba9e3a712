using FFImageLoading;
using Xamarin.Forms;

namespace Belnono.UI.Common.Effects
{
    /// <summary>
    /// Resolved by name "Belnono.TransparentWebViewEffect"; platform code must register the same
    /// string.
    /// </summary>
    public class TransparentWebViewEffect : RoutingEffect
    {
        [Preserve]
        public TransparentWebViewEffect()
            : base($"{nameof(Belnono)}.{nameof(TransparentWebViewEffect)}")
        { }
    }
}
