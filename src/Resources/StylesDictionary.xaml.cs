/*
 * Exposes named styles from the running application's resources as static properties, so code can
 * apply them without their string keys, while instances are the XAML-defined dictionary itself.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Belnono.UI.Common.Controls;

namespace Belnono.UI.Resources
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StylesDictionary : ResourceDictionary
	{
		/// <summary>
		/// Each property repeats the lookup on every access rather than caching, so it needs
		/// Application.Current set and its resources holding the key.
		/// </summary>
		public static Style LabelTitle => GetStyle("styleLabelTitle");

		public static Style LabelTextLight => GetStyle("styleLabelTextLight");

		public static Style LabelTextRegular => GetStyle("styleLabelTextRegular");

		public static Style LabelNavigationBarTitle => GetStyle("styleLabelNavigationBarTitle");

		public static Style LabelSessionDetailHeader => GetStyle("styleLabelSessionDetailHeader");

		public static Style Button => GetStyle("styleButton");

		public static Style ButtonPrimary => GetStyle("styleButtonPrimary");

		public static Style ButtonSecondary => GetStyle("styleButtonSecondary");

		public static Style IconButtonAccent => GetStyle("styleIconButtonAccent");

		public static Style IconButtonDark => GetStyle("styleIconButtonDark");

		public static Style IconButtonNavigation => GetStyle("styleIconButtonNavigation");

		public static Style MenuBarIcon => GetStyle("styleMenuBarIcon");

		public static Style Entry => GetStyle("styleEntry");

		public static Style ProgressIndicator => GetStyle("styleProgressIndicator");

		/// <summary>
		/// The cast fails at run time if the key maps to something other than a Style.
		/// </summary>
		static Style GetStyle(string style) => (Style)Application.Current.Resources[style];

		public StylesDictionary()
		{
			// Loads the styles declared in the companion XAML into this dictionary.
			InitializeComponent();
		}
	}
}
