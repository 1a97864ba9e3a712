/*
 * Adds a switch to the Lottie animation view: on plays progress 0 to 1, and off pins progress at
 * 0, then stops.
 */
using Lottie.Forms;
using Xamarin.Forms;

namespace Belnono.UI.Common.Controls
{
    public sealed class AnimationViewPro : AnimationView
    {
        public void AnimateWithWorkaround(bool isAnimating)
        {
            if (isAnimating)
            {
                PlayMinAndMaxProgress(0f, 1f);
            }
            else
            {
                // An empty 0 to 0 range leaves the first frame showing before the stop.
                PlayMinAndMaxProgress(0f, 0f);
                StopAnimation();
            }
        }
    }
}
