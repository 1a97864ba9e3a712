/*
 * Enumerates menu bar entries; None, being zero, is the default value.
 */
namespace Belnono.UI.Features.Dashboard.Models
{
    public enum MenuBarItem
    {
        None = 0,
        Library,
        Settings
    }
}
