/*
 * Covers the dashboard's Paste URL action. A prompt dialog takes a URL; a media URL leads to the
 * create-session page and then to a session detail whose file_url is that URL. Invalid URLs show
 * an error and then the prompt again. Cancelled or empty answers do nothing, and signed-out users
 * are sent to the simple sign-in page.
 */
using System.Collections.Generic;
using System.Linq;
using Belnono.UI.Features.Account.Views;
using Belnono.UI.Features.Dashboard.ViewModels;
using Belnono.UI.Features.Dashboard.Views;
using Belnono.UI.Features.Sessions.Views;
using Xunit;

namespace Belnono.Tests
{
    public class PasteUrlTests
    {
        [Fact]
        public void APastedUrlBecomesAnUploadedSessionWithoutUpload()
        {
            using var app = new TestApp(x => x.SignedIn()).Start();
            app.WaitForPage<DashboardPage>();
            var viewModel = app.ViewModel<DashboardViewModel>();
            var progress = new List<bool>();
            // Records each ShowsProgressIndicator value as it changes, so a short progress phase
            // is still seen after it has ended.
            viewModel.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(DashboardViewModel.ShowsProgressIndicator))
                {
                    progress.Add(viewModel.ShowsProgressIndicator);
                }
            };
            app.Host.Press("Paste URL");
            var prompt = app.NextDialog("Paste URL");
            Assert.Equal("prompt", prompt.Kind);
            prompt.Answer("https://media.example/talks/keynote.mp4");

            app.WaitForPage<CreateSessionPage>();
            Assert.Contains(true, progress);
            app.Host.Press("Save session");
            app.WaitForPage<SessionDetailPage>();
            // The status is written after the page appears, so the test polls; Detail reads the
            // single session_details document from firestore.json.
            app.WaitUntil(() => (string)UploadFileTests.Detail(app)["firebase_status"] == "uploaded", "the uploaded status");
            Assert.Equal("https://media.example/talks/keynote.mp4", (string)UploadFileTests.Detail(app)["file_url"]);
            // No storage folder means nothing was copied into storage for a pasted URL.
            Assert.False(System.IO.Directory.Exists(System.IO.Path.Combine(app.Data, "storage")));
        }

        [Fact]
        public void AMalformedOrRejectedUrlShowsTheErrorAndThePromptAgain()
        {
            using var app = new TestApp(x => x.SignedIn()).Start();
            app.WaitForPage<DashboardPage>();
            app.Host.Press("Paste URL");
            // Each rejected answer brings an Invalid URL dialog and then the prompt again: once
            // for a malformed string, once for a URL of a non-media type. The .ogg URL is
            // accepted.
            app.NextDialog("Paste URL").Answer("not a url");
            app.NextDialog("Invalid URL").Answer("OK");
            app.NextDialog("Paste URL").Answer("https://media.example/notes.txt");
            app.NextDialog("Invalid URL").Answer("OK");
            app.NextDialog("Paste URL").Answer("https://media.example/talk.ogg");

            app.WaitForPage<CreateSessionPage>();
        }

        [Fact]
        public void CancelOrAnEmptyEntryDoesNothing()
        {
            using var app = new TestApp(x => x.SignedIn()).Start();
            app.WaitForPage<DashboardPage>();
            app.Host.Press("Paste URL");
            // A null answer is the cancel case and the empty string is the empty entry.
            app.NextDialog("Paste URL").Answer(null);
            app.Host.Press("Paste URL");
            app.NextDialog("Paste URL").Answer("");

            // Gives the app time to react, then checks that it neither navigated nor opened
            // another dialog.
            System.Threading.Thread.Sleep(500);
            Assert.IsType<DashboardPage>(app.Host.CurrentPage);
            Assert.False(app.Host.TryTakeDialog(out _));
        }

        [Fact]
        public void SignedOutPasteUrlOpensSignIn()
        {
            // Without SignedIn() the app starts signed out.
            using var app = new TestApp().Start();
            app.WaitForPage<DashboardPage>();
            app.Host.Press("Paste URL");
            app.WaitForPage<SimpleSignInPage>();
        }
    }
}
