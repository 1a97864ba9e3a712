/*
 * Opens email composition from a Xamarin.Essentials EmailMessage, or from subject, body and
 * recipients as plain text or HTML.
 */
namespace Belnono.UI.Common.Services.Email {
    using System.Threading.Tasks;
    using Xamarin.Essentials;

    public interface IEmailService {
        Task ComposeAsync(EmailMessage message);
        Task ComposePlainAsync(string subject, string body, params string[] to);
        Task ComposeHtmlAsync(string subject, string body, params string[] to);
    }
}
