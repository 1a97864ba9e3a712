// Stand-in for Xamarin.Essentials' Share (off a phone the served package throws): the shared
// text is written to the outbox as the chosen app would receive it.
using System.Drawing;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareTextRequest
    {
        public string Subject { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
        public Rectangle PresentationSourceBounds { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            DataFolder.WriteToOutbox("share", $"Title: {request.Title}\nSubject: {request.Subject}\nUri: {request.Uri}\n\n{request.Text}");
            return Task.CompletedTask;
        }
    }
}
