// Stand-in for Xamarin.Essentials' Email (off a phone the served package throws): the composed
// mail is written to the outbox as the mail app would receive it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum EmailBodyFormat
    {
        PlainText,
        Html
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public EmailBodyFormat BodyFormat { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            // Attachments appear only as file names in the written text; unlike the package, the
            // stub neither reads nor attaches the files.
            DataFolder.WriteToOutbox("mail",
                                     $"To: {string.Join(", ", message.To)}\n" +
                                     $"Subject: {message.Subject}\n" +
                                     $"Format: {message.BodyFormat}\n" +
                                     $"Attachments: {string.Join(", ", message.Attachments.Select(x => Path.GetFileName(x.FullPath)))}\n\n" +
                                     message.Body);
            return Task.CompletedTask;
        }
    }
}
