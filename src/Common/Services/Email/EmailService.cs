/*
 * Opens the platform email composer through Xamarin.Essentials, with helpers that build a
 * plain-text or HTML message from a subject, body and recipient list.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Belnono.UI.Common.Services.Email
{
    public sealed class EmailService : IEmailService
    {
        public Task ComposeAsync(EmailMessage message) => Xamarin.Essentials.Email.ComposeAsync(message);

        /// <summary>
        /// With no recipients the To list is empty; an explicit null array makes ToList throw.
        /// </summary>
        public Task ComposePlainAsync(string subject, string body, params string[] to) =>
            ComposeAsync(new EmailMessage { Subject = subject, Body = body, BodyFormat = EmailBodyFormat.PlainText, To = to.ToList()});

        public Task ComposeHtmlAsync(string subject, string body, params string[] to) =>
            ComposeAsync(new EmailMessage { Subject = subject, Body = body, BodyFormat = EmailBodyFormat.Html, To = to.ToList()});
    }
}
