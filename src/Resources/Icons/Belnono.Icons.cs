namespace Belnono.UI.Resources.Icons
{
    /// <summary>
    /// Image resource names for icons, as static properties that return fixed strings. Controls
    /// take these values directly, for example when the settings view sets IconRef.Logout as an
    /// IconButton's Icon, so each string has to match the name of a bundled image.
    /// </summary>
    public static class IconRef
    {
        public static string BelnonoA => "belnono_a";
        public static string Belnono => "belnono";
        public static string Add => "add";
        public static string ArrowDown => "arrow_down";
        public static string ArrowLongLeft => "arrow_long_left";
        public static string ArrowLongRight => "arrow_long_right";
        public static string Close => "close";
        public static string Edit => "edit";
        public static string Error => "error";
        public static string FAQ => "faq";
        public static string FilterList => "filter_list";
        public static string Library => "library";
        public static string Logout => "logout";
        public static string Settings => "settings";
        public static string Share => "share";
        public static string StarOutline => "star_outline";
    }
}
