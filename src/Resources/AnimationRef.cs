/*
 * Holds the file name of the record animation asset.
 */
namespace Belnono.UI.Resources
{
    public static class AnimationRef
    {
        public static string Record = "animation_record.json";
    }
}
