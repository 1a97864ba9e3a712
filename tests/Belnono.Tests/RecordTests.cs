/*
 * Exercises the record page. Starting a recording switches the texts and starts the animation;
 * stopping it writes one WAV file into Data/recordings and opens the create-session page, whose
 * save uploads the file. A microphone denied through an environment variable brings a dialog and
 * no recording. Signed-out users are sent to sign-in.
 */
using System;
using System.IO;
using Belnono.UI.Common.Controls;
using Belnono.UI.Features.Account.Views;
using Belnono.UI.Features.Dashboard.Views;
using Belnono.UI.Features.Record.ViewModels;
using Belnono.UI.Features.Record.Views;
using Belnono.UI.Features.Sessions.ViewModels;
using Belnono.UI.Features.Sessions.Views;
using Xunit;

namespace Belnono.Tests
{
    public class RecordTests
    {
        static RecordViewModel OpenRecordPage(TestApp app)
        {
            app.WaitForPage<DashboardPage>();
            app.Host.Press("Record");
            app.WaitForPage<RecordPage>();
            return app.ViewModel<RecordViewModel>();
        }

        [Fact]
        public void ARecordingBecomesAnUploadedSession()
        {
            using var app = new TestApp(x => x.SignedIn()).Start();
            var viewModel = OpenRecordPage(app);
            // Takes the first child of the page's Grid content by reflection as the
            // AnimationViewPro, reading it through Host.OnMain like the other UI reads here.
            var animation = (AnimationViewPro)app.Host.OnMain(() => ((Xamarin.Forms.Grid)app.Host.CurrentPage.GetType().GetProperty("Content").GetValue(app.Host.CurrentPage)).Children[0]);
            app.Host.Press("Start recording");
            app.WaitUntil(() => viewModel.IsRecording, "the recording");
            Assert.Contains("Recording…", app.Host.Texts());
            Assert.Contains("Stop recording", app.Host.Texts());
            Assert.DoesNotContain("Start recording", app.Host.Texts());
            app.WaitUntil(() => animation.IsAnimating, "the animation");

            // Records for about half a second, so the size check below has audio to measure.
            System.Threading.Thread.Sleep(500);
            app.Host.Press("Stop recording");
            app.WaitForPage<CreateSessionPage>();
            Assert.False(viewModel.IsRecording);
            var recording = Assert.Single(Directory.GetFiles(Path.Combine(app.Data, "recordings")));
            // The lower bound is 44 + 2 × 16000 × 0.4 = 12844 bytes: a WAV header plus 0.4 s of
            // 2-byte samples at 16000 per second, kept below the 0.5 s recorded to leave slack.
            Assert.True(new FileInfo(recording).Length > 44 + 2 * 16000 * 0.4);

            app.Host.Press("Save session");
            app.WaitForPage<SessionDetailPage>();
            app.WaitUntil(() => (string)UploadFileTests.Detail(app)["firebase_status"] == "uploaded", "the upload");
            Assert.EndsWith(".wav", (string)UploadFileTests.Detail(app)["file_url"]);
            // After the save, the record page must be gone from the navigation stack.
            Assert.DoesNotContain(app.Host.OnMain(() => app.Host.Shell.CurrentItem.CurrentItem.Stack), x => x is RecordPage);
        }

        [Fact]
        public void ADeniedMicrophoneShowsTheDialogAndRecordsNothing()
        {
            using var app = new TestApp(x => x.SignedIn()).Start();
            // Set after the start but before the press; Dispose clears it, so later tests are not
            // affected.
            Environment.SetEnvironmentVariable("BELNONO_DENIED_PERMISSIONS", "Microphone");
            var viewModel = OpenRecordPage(app);
            app.Host.Press("Start recording");

            app.NextDialog("Microphone needed");
            Assert.False(viewModel.IsRecording);
            Assert.False(Directory.Exists(Path.Combine(app.Data, "recordings")));
        }

        [Fact]
        public void SignedOutRecordOpensSignIn()
        {
            using var app = new TestApp().Start();
            app.WaitForPage<DashboardPage>();
            app.Host.Press("Record");
            app.WaitForPage<SimpleSignInPage>();
        }
    }
}
