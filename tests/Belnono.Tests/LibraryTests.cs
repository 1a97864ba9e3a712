/*
 * Tests the session library and the session detail page against sessions seeded into
 * firestore.json. AddSession writes two documents per session, a full one under session_details
 * and a short summary under the default board and group, and edits and deletes must change both.
 * StartWithSessions signs in, turns analytics on, seeds an older and a newer session and starts
 * the app. OpenLibrary presses the library button and returns the SessionsView's view model once
 * it has rows.
 */
using System;
using System.IO;
using System.Linq;
using Belnono.UI.Features.Account.Views;
using Belnono.UI.Features.Dashboard.ViewModels;
using Belnono.UI.Features.Dashboard.Views;
using Belnono.UI.Features.Sessions.ViewModels;
using Belnono.UI.Features.Sessions.Views;
using Belnono.UI.Features.Settings.Views;
using Newtonsoft.Json.Linq;
using Plugin.Firebase.Firestore;
using Xunit;

namespace Belnono.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Path of the summary collection for the seeded workspace's default board and default
        /// group, which is what the library lists.
        /// </summary>
        const string Summaries = "workspaces/anna@example.com/boards/default/groups/default/sessions";

        /// <summary>
        /// The board and group are embedded in the detail document. boardId lets a test name a
        /// board with no seeded board document, while the summary still lands under the default
        /// path. Status defaults to "uploaded" and output to none.
        /// </summary>
        static void AddSession(TestApp app, string id, string title, DateTimeOffset date, string status = "uploaded", JObject output = null, string boardId = "default")
        {
            var board = new JObject { ["id"] = boardId, ["title"] = "Default", ["creation_date"] = date };
            var group = new JObject { ["id"] = "default", ["title"] = "Default", ["creation_date"] = date };
            app.ChangeJson("firestore.json", x =>
            {
                x[$"session_details/{id}"] = new JObject
                {
                    ["title"] = title, ["workspace_id"] = "anna@example.com", ["firebase_status"] = status, ["creation_date"] = date,
                    ["board"] = board, ["group"] = group, ["output"] = output,
                    ["creator"] = new JObject { ["id"] = "u1", ["email"] = "anna@example.com", ["first_name"] = "Anna", ["last_name"] = "Berg" }
                };
                // The summary keeps only title and creation_date; the library's order follows that
                // creation_date.
                x[$"{Summaries}/{id}"] = new JObject { ["title"] = title, ["creation_date"] = date };
            });
        }

        /// <summary>
        /// prepare runs after the two default sessions are seeded, so a test can add more before
        /// the app starts.
        /// </summary>
        static TestApp StartWithSessions(Action<TestApp> prepare = null) =>
            new TestApp(x =>
            {
                x.SignedIn();
                // Analytics is turned on, which the delete test relies on when it looks for
                // delete_session in analytics.log.
                x.SetPreference("is_analytics_enabled", true);
                AddSession(x, "s1", "Older", new DateTimeOffset(2024, 3, 7, 10, 0, 0, TimeSpan.Zero));
                AddSession(x, "s2", "Newer", new DateTimeOffset(2025, 1, 2, 10, 0, 0, TimeSpan.Zero));
                prepare?.Invoke(x);
            }).Start();

        static SessionsViewModel OpenLibrary(TestApp app)
        {
            app.WaitForPage<DashboardPage>();
            app.Host.Press("library");
            // The SessionsView can exist before its view model is set, so the wait checks both.
            // The row wait treats a null SessionCells as not ready, because the comparison is then
            // false.
            app.WaitUntil(() => app.Host.Elements().OfType<SessionsView>().Any(x => x.ViewModel != null), "the library");
            var viewModel = app.Host.Elements().OfType<SessionsView>().Single().ViewModel;
            app.WaitUntil(() => viewModel.SessionCells?.Count > 0, "the sessions");
            return viewModel;
        }

        [Fact]
        public void TheLibraryListsTheSessionsNewestFirstAndFollowsChanges()
        {
            using var app = StartWithSessions();
            var viewModel = OpenLibrary(app);
            // Rows come newest first by creation_date.
            Assert.Equal(new[] { "Newer", "Older" }, viewModel.SessionCells.Select(x => x.Title));
            // The date string puts day and month on its first line and the year on the second.
            Assert.Equal("07.03\n2024", viewModel.SessionCells[1].CreationDateString);
            Assert.False(viewModel.ShowsProgressIndicator);
            Assert.Equal("Library", app.ViewModel<DashboardViewModel>().NavigationBarTitle);
            Assert.Contains("Older", app.Host.Texts());

            // Moving the older summary's creation_date to now through Firestore directly brings
            // "Older" to the top, so the list follows live changes of the summaries.
            CrossFirebaseFirestore.Current.GetDocument($"{Summaries}/s1").UpdateDataAsync(new() { ["creation_date"] = DateTimeOffset.Now }).Wait();
            app.WaitUntil(() => viewModel.SessionCells.First().Title == "Older", "the new order");

            // The settings button swaps the library for the settings panel. A second press closes
            // the panel and leaves the navigation bar title empty.
            app.Host.Press("settings");
            app.WaitUntil(() => app.Host.Elements().OfType<SettingsView>().Any() && !app.Host.Elements().OfType<SessionsView>().Any(), "the settings panel");
            app.Host.Press("settings");
            app.WaitUntil(() => !app.Host.Elements().OfType<SettingsView>().Any(), "no panel");
            Assert.Equal("", app.ViewModel<DashboardViewModel>().NavigationBarTitle);
        }

        [Fact]
        public void SignedOutLibraryOpensSignIn()
        {
            using var app = new TestApp().Start();
            app.WaitForPage<DashboardPage>();
            app.Host.Press("library");
            // Without a sign-in, the library button leads to the sign-in page instead.
            app.WaitForPage<SimpleSignInPage>();
        }

        [Fact]
        public void EditTitleRenamesBothDocumentsAndTheRowOrNothing()
        {
            // s3 points at the board "gone", which has no board document, so renaming it must
            // fail.
            using var app = StartWithSessions(x => AddSession(x, "s3", "Lost", new DateTimeOffset(2023, 1, 1, 0, 0, 0, TimeSpan.Zero), boardId: "gone"));
            var viewModel = OpenLibrary(app);
            // "edit" acts on the top row, the newest session s2. The first prompt is cancelled
            // with null and the second answered with an empty text, and neither changes the title;
            // only "Renamed" takes effect.
            app.Host.Press("edit");
            var prompt = app.NextDialog("Rename session");
            Assert.Equal("prompt", prompt.Kind);
            prompt.Answer(null);
            app.Host.Press("edit");
            app.NextDialog("Rename session").Answer("");
            app.Host.Press("edit");
            app.NextDialog("Rename session").Answer("Renamed");

            // The rename reaches both the summary and the detail document of s2 as well as the
            // row, while s1 is untouched.
            app.WaitUntil(() => (string)app.ReadJson("firestore.json")[$"{Summaries}/s2"]["title"] == "Renamed", "the renamed summary");
            Assert.Equal("Renamed", (string)app.ReadJson("firestore.json")["session_details/s2"]["title"]);
            Assert.Equal("Renamed", viewModel.SessionCells.First().Title);
            Assert.Equal("Older", (string)app.ReadJson("firestore.json")["session_details/s1"]["title"]);

            var lost = viewModel.SessionCells.Single(x => x.Title == "Lost");
            // The command is started directly, with an error handler that swallows the failure, so
            // it cannot throw out of OnMain.
            app.Host.OnMain(() => lost.EditTitleCommand.Execute().Subscribe(_ => { }, _ => { }));
            app.NextDialog("Rename session").Answer("Found");
            // The failed rename shows an error and leaves both the row title and the detail
            // document as they were.
            app.NextDialog("Something went wrong");
            Assert.Equal("Lost", lost.Title);
            Assert.Equal("Lost", (string)app.ReadJson("firestore.json")["session_details/s3"]["title"]);
        }

        [Fact]
        public void ARowOpensTheDetailOfItsSessionByStatus()
        {
            // Output for a ready session: a hero image, two keywords, two speakers and one content
            // block starting at second 3725.
            var output = new JObject
            {
                ["image"] = "http://127.0.0.1/hero.png",
                ["keywords"] = new JArray("budget", "plan"),
                ["speakers"] = new JArray(new JObject { ["index"] = 0, ["name"] = "Anna" }, new JObject { ["index"] = 1, ["name"] = "Bo" }),
                ["content_blocks"] = new JArray(new JObject { ["start_second"] = 3725, ["speaker_index"] = 0, ["speaker_name"] = "Anna", ["content"] = "Hello" })
            };
            using var app = StartWithSessions(x =>
            {
                // Three more sessions cover the statuses: ready with output, transcribing, and
                // upload_failed.
                AddSession(x, "s4", "Ready one", new DateTimeOffset(2026, 2, 3, 0, 0, 0, TimeSpan.Zero), "ready", output);
                AddSession(x, "s5", "Busy", new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero), "transcribing");
                AddSession(x, "s6", "Broken", new DateTimeOffset(2019, 1, 1, 0, 0, 0, TimeSpan.Zero), "upload_failed");
            });
            var viewModel = OpenLibrary(app);
            // Execute only builds the observable, so Subscribe is what actually starts the
            // navigation.
            app.Host.OnMain(() => viewModel.SessionCells.Single(x => x.Title == "Ready one").NavigateToDetailsCommand.Execute().Subscribe());

            app.WaitForPage<SessionDetailPage>();
            var detail = app.ViewModel<SessionDetailViewModel>();
            // A ready session ends in the content view, whose texts show the title, the long date,
            // the creator's name and the joined lists.
            app.WaitUntil(() => detail.ShowsContentView, "the content");
            var texts = app.Host.Texts();
            Assert.Contains("Ready one", texts);
            Assert.Contains("03. February 2026", texts);
            Assert.Contains("Anna Berg", texts);
            // Keywords and speaker names are each joined with a comma and a space.
            Assert.Contains("budget, plan", texts);
            Assert.Contains("Anna, Bo", texts);
            var blocks = app.Host.OnMain(() => app.Host.Elements().OfType<ContentBlocksView>().Single());
            // 3725 seconds are 1 hour, 2 minutes and 5 seconds, giving 01:02:05. Each block
            // renders as its time, then "speaker: content", then a blank line.
            Assert.Equal("01:02:05\nAnna: Hello\n\n", app.Host.OnMain(() => blocks.FormattedText.ToString()));
            // Setting Source to null clears all spans.
            app.Host.OnMain(() => blocks.Source = null);
            Assert.Empty(blocks.FormattedText.Spans);
            // The hero image is the only CachedImage that is not an SvgCachedImage, and its source
            // string loses the "Uri: " prefix before the compare.
            Assert.Equal("http://127.0.0.1/hero.png", app.Host.OnMain(() => app.Host.Elements().OfType<FFImageLoading.Forms.CachedImage>().Single(x => !(x is FFImageLoading.Svg.Forms.SvgCachedImage)).Source.ToString().Replace("Uri: ", "")));

            // Share puts one entry into the "share" outbox, holding the generateSessionPdf URL for
            // s4 and the share subject.
            app.Host.Press("share");
            app.WaitUntil(() => app.Outbox("share").Length == 1, "the share");
            Assert.Contains("Uri: http://127.0.0.1:5081/functions/generateSessionPdf?session_id=s4", app.Outbox("share").Single());
            Assert.Contains("Subject: A session from Belnono", app.Outbox("share").Single());

            // A transcribing session shows the progress view and has no share button, so Press
            // throws ArgumentException.
            app.Host.ReceiveLink("session_detail?session_id=s5");
            app.WaitUntil(() => app.Host.Texts().Contains("Transcribing…"), "the progress view");
            Assert.Throws<ArgumentException>(() => app.Host.Press("share"));
            // A session whose upload failed shows the error view with its message.
            app.Host.ReceiveLink("session_detail?session_id=s6");
            app.WaitUntil(() => app.ViewModel<SessionDetailViewModel>().ShowsErrorView && app.Host.Texts().Contains("The upload failed."), "the error view");
        }

        [Fact]
        public void DeleteRemovesBothDocumentsAndTheRow()
        {
            using var app = StartWithSessions();
            var viewModel = OpenLibrary(app);
            app.Host.OnMain(() => viewModel.SessionCells.Single(x => x.Title == "Older").NavigateToDetailsCommand.Execute().Subscribe());
            app.WaitForPage<SessionDetailPage>();
            app.WaitUntil(() => app.Host.Texts().Contains("Older"), "the detail");
            // Delete on the detail page goes back to the dashboard and removes the row, both
            // documents, and logs delete_session to analytics.
            app.Host.Press("Delete");

            app.WaitForPage<DashboardPage>();
            app.WaitUntil(() => viewModel.SessionCells.Count == 1, "the row removed");
            var store = app.ReadJson("firestore.json");
            Assert.Null(store["session_details/s1"]);
            Assert.Null(store[$"{Summaries}/s1"]);
            Assert.Contains("delete_session", File.ReadAllText(Path.Combine(app.Data, "analytics.log")));
        }
    }
}
