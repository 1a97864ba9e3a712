/*
 * Raises touch events when its OnTouchBegan and OnTouchEnd methods are called. It also reports a
 * Click when the release follows the press within 500 ms.
 */
using Xamarin.Forms;

namespace Belnono.UI.Common.Controls
{
    public class TouchObservableView : View
    {
        public event System.EventHandler TouchBegan;
        public event System.EventHandler TouchEnd;
        public event System.EventHandler Click;

        long _touchStartTime = 0;

        public void OnTouchBegan()
        {
            TouchBegan?.Invoke(this, System.EventArgs.Empty);
            _touchStartTime = System.DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        public void OnTouchEnd()
        {
            TouchEnd?.Invoke(this, System.EventArgs.Empty);
            // Without a prior OnTouchBegan the start time is 0, so the duration is huge and no
            // Click fires.
            long duration = System.DateTimeOffset.Now.ToUnixTimeMilliseconds() - _touchStartTime;
            if (duration < 500)
            {
                Click?.Invoke(this, System.EventArgs.Empty);
            }
        }
    }
}
