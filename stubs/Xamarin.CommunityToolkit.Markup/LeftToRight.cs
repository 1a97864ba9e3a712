// Stand-in for the Xamarin.CommunityToolkit.Markup package (not served by any registry): left and
// right for a left-to-right layout.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Markup.LeftToRight
{
    public static class ViewInLeftToRightExtensions
    {
        public static T Left<T>(this T view) where T : View => view.Horizontal(LayoutOptions.Start);

        public static T Right<T>(this T view) where T : View => view.Horizontal(LayoutOptions.End);
    }
}
