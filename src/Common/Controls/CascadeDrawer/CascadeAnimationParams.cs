/*
 * Immutable instruction from the coordinator telling the drawer to shift the item at Level by
 * TranslateFactor steps of its translation distance, and optionally to close that item.
 */
namespace Belnono.UI.Common.Controls.CascadeDrawer
{
    public sealed class CascadeAnimationParams
    {
        public CascadeAnimationParams(int translateFactor, int level, bool shouldRotateIcon = false)
        {
            TranslateFactor = translateFactor;
            Level = level;
            ShouldRotateIcon = shouldRotateIcon;
        }

        public int TranslateFactor { get; }
        public int Level { get; }
        public bool ShouldRotateIcon { get; }

        public override string ToString()
        {
            return $"[{nameof(CascadeAnimationParams)}: {nameof(Level)}={Level}, {nameof(TranslateFactor)}={TranslateFactor}, {nameof(ShouldRotateIcon)}={ShouldRotateIcon}]";
        }
    }
}
