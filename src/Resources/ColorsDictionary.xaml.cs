/*
 * Resource dictionary of app colours. Each static property looks up its key in the application's
 * resources on every access, and nothing is cached. This means the properties only resolve once
 * Application.Current is set and its resources contain the matching keys.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Belnono.UI.Resources
{
    [Preserve(AllMembers = true)]
    public partial class ColorsDictionary : ResourceDictionary
    {
        public static Color Accent => GetColor("colorAccent");
        public static Color Error => GetColor("colorError");

        public static Color TextDark => GetColor("colorTextDark");
        public static Color TextMedium => GetColor("colorTextMedium");
        public static Color TextLight => GetColor("colorTextLight");

        public static Color BackgroundLight => GetColor("colorBackgroundLight");
        public static Color DividerLight => GetColor("colorDividerLight");

        public static Color ButtonPrimaryBackground => GetColor("colorButtonPrimaryBackground");
        public static Color ButtonPrimaryText => GetColor("colorButtonPrimaryText");
        public static Color ButtonSecondaryBackground => GetColor("colorButtonSecondaryBackground");
        public static Color ButtonSecondaryText => GetColor("colorButtonSecondaryText");

        public static Color IconAccent => GetColor("colorIconAccent");
        public static Color IconAccentPressed => GetColor("colorIconAccentPressed");
        public static Color IconDark => GetColor("colorIconDark");
        public static Color IconDarkPressed => GetColor("colorIconDarkPressed");

        public static Color SwitchOn => GetColor("colorSwitchOn");
        public static Color SwitchThumb => GetColor("colorSwitchThumb");

        public static Color EntryText => GetColor("colorEntryText");
        public static Color EntryBackground => GetColor("colorEntryBackground");

        /// <summary>
        /// The explicit cast unboxes the stored value, so an entry that is not a Color throws
        /// InvalidCastException, and a missing key fails in the indexer rather than returning a
        /// default.
        /// </summary>
        private static Color GetColor(string color) => (Color) Application.Current.Resources[color];

        public ColorsDictionary()
        {
            InitializeComponent();
        }
    }
}
