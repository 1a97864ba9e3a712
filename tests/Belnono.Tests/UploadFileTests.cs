/*
 * Covers picking a file on the dashboard, where the picked path comes from BELNONO_PICK_FILE. An
 * audio or video file leads through the create-session page to a session detail whose upload is
 * stored under Data/storage. Other types show a dialog, and no pick does nothing. Detail reads the
 * single session_details document from firestore.json, and RecordUserInfoTexts collects the detail
 * page's status texts. Failures are forced by removing current_uid from auth.json or by making
 * storage a file instead of a folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Belnono.UI.Common.Services.Upload;
using Belnono.UI.Features.Account.Views;
using Belnono.UI.Features.Dashboard.Views;
using Belnono.UI.Features.Sessions.ViewModels;
using Belnono.UI.Features.Sessions.Views;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Belnono.Tests
{
    public class UploadFileTests
    {
        /// <summary>
        /// Writes a zero-filled file of the given size and makes it the next pick through
        /// BELNONO_PICK_FILE, which Dispose clears.
        /// </summary>
        static string MakeFile(TestApp app, string name, int size)
        {
            var path = Path.Combine(app.Data, name);
            File.WriteAllBytes(path, new byte[size]);
            Environment.SetEnvironmentVariable("BELNONO_PICK_FILE", path);
            return path;
        }

        /// <summary>
        /// Single requires firestore.json to hold exactly one session_details document; the paste
        /// and record tests use this helper too.
        /// </summary>
        internal static JObject Detail(TestApp app) =>
            (JObject)app.ReadJson("firestore.json").Properties().Single(x => x.Name.StartsWith("session_details/")).Value;

        /// <summary>
        /// The texts the detail page's label shows, recorded from the moment the page is shown.
        /// </summary>
        internal static List<string> RecordUserInfoTexts(TestApp app)
        {
            var texts = new List<string>();
            // Handles every Shell navigation; whenever a SessionDetailPage is current, changes to
            // its UserInfoText are added. It must be called before reaching the detail page, or
            // the early texts are missed.
            app.Host.OnMain(() => app.Host.Shell.Navigated += (_, e) =>
            {
                if (app.Host.Shell.CurrentPage is SessionDetailPage page)
                {
                    var viewModel = (SessionDetailViewModel)page.BindingContext;
                    viewModel.PropertyChanged += (__, p) =>
                    {
                        if (p.PropertyName == nameof(SessionDetailViewModel.UserInfoText))
                        {
                            // Adds under a lock, because the list is filled from the app's side
                            // while the test holds it.
                            lock (texts)
                            {
                                texts.Add(viewModel.UserInfoText);
                            }
                        }
                    };
                }
            });
            return texts;
        }

        [Fact]
        public void APickedAudioFileBecomesAnUploadedSession()
        {
            using var app = new TestApp(x => x.SignedIn()).Start();
            // The upper-case extension is still accepted, and the stored copy is checked below to
            // end in lower-case .mp3.
            MakeFile(app, "Talk.MP3", 300_000);
            app.WaitForPage<DashboardPage>();
            var texts = RecordUserInfoTexts(app);
            app.Host.Press("Upload file");
            app.WaitForPage<CreateSessionPage>();
            app.Host.Press("Save session");

            app.WaitForPage<SessionDetailPage>();
            app.WaitUntil(() => (string)Detail(app)["firebase_status"] == "uploaded", "the uploaded status");
            var detail = Detail(app);
            // The title is two digits, a colon, two digits and then h, such as 14:05 h.
            Assert.Matches(@"^\d\d:\d\d h$", (string)detail["title"]);
            Assert.Equal("anna@example.com", (string)detail["workspace_id"]);
            // Saving the create page unchanged gives these defaults: board default, category
            // meeting and one speaker.
            Assert.Equal("default", (string)detail["board"]["id"]);
            Assert.Equal("meeting", (string)detail["input"]["input_category"]);
            Assert.Equal(1, (long)detail["input"]["number_of_speakers"]);
            // file_url is a file URI whose local path must lie under storage/uploads/u1 and hold
            // all 300000 bytes.
            var stored = new Uri((string)detail["file_url"]).LocalPath;
            Assert.StartsWith(Path.Combine(app.Data, "storage", "uploads", "u1"), stored);
            Assert.EndsWith(".mp3", stored);
            Assert.Equal(300_000, new FileInfo(stored).Length);
            app.WaitUntil(() => app.Host.Texts().Contains("Uploaded. The transcription starts soon."), "the uploaded label");
            // Some progress text other than 0 % must have shown before the final label.
            Assert.Contains(texts.ToList(), x => x != null && x.StartsWith("Uploading:") && x != "Uploading: 0 %");

            // Reads the private _uploadService field by reflection, so the test can call the
            // upload service directly.
            var uploads = (IUploadService)typeof(SessionDetailViewModel).GetField("_uploadService", BindingFlags.NonPublic | BindingFlags.Instance)
                                                                        .GetValue(app.ViewModel<SessionDetailViewModel>());
            // Two uploads share the job id again. Disposing the first subscription still leaves
            // the job running, and subscribing to the second then runs the job to its end.
            var first = uploads.StartUpload("again", MakeFile(app, "a.wav", 10));
            var second = uploads.StartUpload("again", MakeFile(app, "b.m4a", 10));
            first.Subscribe().Dispose();
            Assert.True(uploads.IsJobRunning("again"));
            second.Subscribe();
            app.WaitUntil(() => !uploads.IsJobRunning("again"), "the end of the second upload");
        }

        [Fact]
        public void SignedOutUploadOpensSignIn()
        {
            using var app = new TestApp().Start();
            app.WaitForPage<DashboardPage>();
            app.Host.Press("Upload file");
            app.WaitForPage<SimpleSignInPage>();
        }

        [Fact]
        public void AFileOfAnotherTypeShowsTheDialogAndNoPickDoesNothing()
        {
            using var app = new TestApp(x => x.SignedIn()).Start();
            app.WaitForPage<DashboardPage>();
            // A .txt file is not an accepted type.
            MakeFile(app, "notes.txt", 10);
            app.Host.Press("Upload file");
            app.NextDialog("Wrong file type");

            // With the variable cleared there is no pick, so pressing again must leave the
            // dashboard as it is, with no dialog.
            Environment.SetEnvironmentVariable("BELNONO_PICK_FILE", null);
            app.Host.Press("Upload file");
            System.Threading.Thread.Sleep(500);
            Assert.IsType<DashboardPage>(app.Host.CurrentPage);
            Assert.False(app.Host.TryTakeDialog(out _));
        }

        [Fact]
        public void TheCategoryAndSpeakersGoIntoTheRequestAndAFailureShowsTheError()
        {
            using var app = new TestApp(x => x.SignedIn()).Start();
            MakeFile(app, "clip.mov", 1000);
            app.WaitForPage<DashboardPage>();
            app.Host.Press("Upload file");
            app.WaitForPage<CreateSessionPage>();
            var viewModel = app.ViewModel<CreateSessionViewModel>();
            // Five categories, and speaker counts 1 to 20 as strings.
            Assert.Equal(5, viewModel.InputCategories.Count());
            Assert.Equal(Enumerable.Range(1, 20).Select(x => x.ToString()), viewModel.NumberOfSpeakerItems);

            // Removing current_uid while the page is open makes the save fail with a dialog; the
            // page stays and the progress ends.
            app.ChangeJson("auth.json", x => x.Remove("current_uid"));
            app.Host.Press("Save session");
            app.NextDialog("Something went wrong");
            Assert.IsType<CreateSessionPage>(app.Host.CurrentPage);
            app.WaitUntil(() => !viewModel.ShowsProgressIndicator, "the end of progress");

            app.ChangeJson("auth.json", x => x["current_uid"] = "u1");
            app.Host.OnMain(() =>
            {
                // Index 3 gives the category article, and index 4 gives 5 speakers because the
                // speaker list starts at 1.
                viewModel.SelectedInputCategoryIndex = 3;
                viewModel.SelectedNumberOfSpeakersIndex = 4;
            });
            app.Host.Press("Save session");
            app.WaitForPage<SessionDetailPage>();
            Assert.Equal("article", (string)Detail(app)["input"]["input_category"]);
            Assert.Equal(5, (long)Detail(app)["input"]["number_of_speakers"]);
        }

        [Fact]
        public void AFailedUploadShowsTheUploadFailedView()
        {
            using var app = new TestApp(x =>
            {
                x.SignedIn();
                // A file named storage stops the storage folder from being created, so the upload
                // fails after the detail page has opened.
                File.WriteAllText(Path.Combine(x.Data, "storage"), "not a folder");
            }).Start();
            MakeFile(app, "talk.wav", 1000);
            app.WaitForPage<DashboardPage>();
            app.Host.Press("Upload file");
            app.WaitForPage<CreateSessionPage>();
            app.Host.Press("Save session");

            app.WaitForPage<SessionDetailPage>();
            app.WaitUntil(() => (string)Detail(app)["firebase_status"] == "upload_failed", "the failed status");
            var viewModel = app.ViewModel<SessionDetailViewModel>();
            app.WaitUntil(() => viewModel.ShowsErrorView, "the error view");
            Assert.Contains("The upload failed.", app.Host.Texts());
        }
    }
}
