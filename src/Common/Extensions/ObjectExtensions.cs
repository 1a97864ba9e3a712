/*
 * Wraps any value, null included, in a one-element array.
 */
namespace Belnono.UI.Common.Extensions
{
    public static class ObjectExtensions
    {
        public static T[] ToSingleArray<T>(this T @this) => new[] { @this };
    }
}
