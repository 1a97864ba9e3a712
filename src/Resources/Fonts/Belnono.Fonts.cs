/*
 * Font file names as compile-time constants, used to set FontFamily on controls such as the
 * version button in the settings view.
 */
namespace Belnono.UI.Resources.Fonts
{
    public class FontRef
    {
        public const string RalewayLight = "raleway-light.ttf";
        public const string RalewayRegular = "raleway-regular.ttf";
        public const string MontserratRegular = "montserrat-regular.ttf";
        public const string MontserratLight = "montserrat-light.ttf";
        public const string MontserratSemiBold = "montserrat-semi-bold.ttf";
    }
}
