/*
 * Opens the platform share sheet with the given text and optional link. The subject is used as
 * both subject and title.
 */
using System.Drawing;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Belnono.UI.Common.Services.Sharing
{
    public sealed class SharingService : ISharingService
    {
        public Task ShareText(string subject, string text, string uri = null)
        {
            var request = new ShareTextRequest
            {
                Subject = subject,
                Title = subject,
                Text = text,
                Uri = uri,
                PresentationSourceBounds = new Rectangle(0, 20, 0, 0)
            };

            return Share.RequestAsync(request);
        }
    }
}
