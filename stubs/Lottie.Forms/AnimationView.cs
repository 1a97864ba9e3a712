// Stand-in for the Lottie.Forms package (not served by any registry): a plain view with the
// properties the app sets; no renderer draws the animation, but playing and stopping change its
// state.
using Xamarin.Forms;

namespace Lottie.Forms
{
    public enum AnimationSource
    {
        AssetOrBundle,
        EmbeddedResource
    }

    public enum RepeatMode
    {
        Restart,
        Reverse
    }

    public class AnimationView : View
    {
        public static readonly BindableProperty IsAnimatingProperty =
            BindableProperty.Create(nameof(IsAnimating), typeof(bool), typeof(AnimationView), false);

        public string ImageAssetsFolder { get; set; }

        public object Animation { get; set; }

        public AnimationSource AnimationSource { get; set; }

        public RepeatMode RepeatMode { get; set; }

        public bool AutoPlay { get; set; }

        public bool IsAnimating
        {
            get => (bool)GetValue(IsAnimatingProperty);
            private set => SetValue(IsAnimatingProperty, value);
        }

        /// <summary>
        /// Plays from the first to the second progress; an empty range plays nothing.
        /// </summary>
        public void PlayMinAndMaxProgress(float minProgress, float maxProgress) => IsAnimating = maxProgress > minProgress;

        public void StopAnimation() => IsAnimating = false;
    }
}
