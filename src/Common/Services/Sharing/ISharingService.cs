/*
 * Shares text with a subject and an optional URI, which defaults to null.
 */
namespace Belnono.UI.Common.Services.Sharing {
    using System.Threading.Tasks;

    public interface ISharingService {
        Task ShareText(string subject, string text, string uri = null);
    }
}
