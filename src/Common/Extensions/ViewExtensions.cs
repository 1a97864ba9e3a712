using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Belnono.UI
{
    /// <summary>
    /// Fluent and animation helpers that the views use beside the markup extensions.
    /// </summary>
    public static class ViewExtensions
    {
        /// <summary>
        /// The elevation on Android; other platforms ignore it.
        /// </summary>
        public static T AndroidElevation<T>(this T view, float elevation = 1) where T : VisualElement
        {
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.VisualElement.SetElevation(view, elevation);
            return view;
        }

        /// <summary>
        /// Every tap on the view calls the action with the view.
        /// </summary>
        public static T BindTapGesture<T>(this T view, Action<T> onTap) where T : View
        {
            var gesture = new TapGestureRecognizer();
            gesture.Tapped += (_, __) => onTap(view);
            view.GestureRecognizers.Add(gesture);
            return view;
        }

        /// <summary>
        /// Moves the view by the given distances from where its translation is now.
        /// </summary>
        public static Task<bool> TranslateBy(this VisualElement view, double dx, double dy, uint length = 250, Easing easing = null) =>
            view.TranslateTo(view.TranslationX + dx, view.TranslationY + dy, length, easing);

        public static Task<bool> HeightTo(this VisualElement view, double height, uint length = 250, Easing easing = null) =>
            view.AnimateTo(nameof(HeightTo), view.HeightRequest < 0 ? view.Height : view.HeightRequest, height, x => view.HeightRequest = x, length, easing);

        public static Task<bool> BackgroundColorTo(this VisualElement view, Color color, uint length = 250, Easing easing = null)
        {
            var from = view.BackgroundColor == Color.Default ? Color.Transparent : view.BackgroundColor;
            return view.AnimateTo(nameof(BackgroundColorTo),
                                  0,
                                  1,
                                  x => view.BackgroundColor = new Color(from.R + (color.R - from.R) * x,
                                                                        from.G + (color.G - from.G) * x,
                                                                        from.B + (color.B - from.B) * x,
                                                                        from.A + (color.A - from.A) * x),
                                  length,
                                  easing);
        }

        /// <summary>
        /// Completes with true when the animation was cancelled.
        /// </summary>
        static Task<bool> AnimateTo(this VisualElement view, string name, double from, double to, Action<double> step, uint length, Easing easing)
        {
            var completion = new TaskCompletionSource<bool>();
            view.Animate(name, step, from, to, length: length, easing: easing ?? Easing.Linear, finished: (_, cancelled) => completion.SetResult(cancelled));
            return completion.Task;
        }
    }
}
