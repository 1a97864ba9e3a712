/*
 * Checks what the dashboard does at start-up, using TestApp's JSON files for preferences, auth,
 * firestore, messaging, analytics and remote config. Tests seed those files before Start and read
 * them back afterwards to see the effects. They cover the header when signed in and when signed
 * out, a stored sign-in without a workspace id, the remote config fetch and its failure, the
 * analytics opt-in dialog, the timed feedback page, and the data migration from version 0 to 1.
 * Most effects arrive after the page appears, so the tests poll with WaitUntil and a description
 * of what they wait for.
 */
using System;
using System.IO;
using System.Linq;
using Belnono.UI.Features.Dashboard.Views;
using Belnono.UI.Features.Web.Views;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Belnono.Tests
{
    public class DashboardTests
    {
        [Fact]
        public void ASignedInUserSeesTheNameAndNoSignInButton()
        {
            // A signed-in start shows the seeded user's name with no sign-in button, subscribes
            // the "silent" topic and stores an FCM token on the users/u1 document.
            using var app = new TestApp(x => x.SignedIn()).Start();
            app.WaitForPage<DashboardPage>();

            app.WaitUntil(() => app.Host.Texts().Contains("Anna Berg"), "the user's name");
            Assert.DoesNotContain("Sign in", app.Host.Texts());
            // The null-conditional covers a messaging.json without "topics" yet, and comparing
            // with true turns that null into false so the wait keeps polling.
            app.WaitUntil(() => app.ReadJson("messaging.json")["topics"]?.Values<string>().Contains("silent") == true, "the topic subscription");
            app.WaitUntil(() => app.ReadJson("firestore.json")["users/u1"]["fcm_tokens"] != null, "the FCM token registered");
        }

        [Fact]
        public void ASignedOutUserSeesSignInAndNoName()
        {
            using var app = new TestApp().Start();
            app.WaitForPage<DashboardPage>();

            app.WaitUntil(() => app.Host.Texts().Contains("Sign in"), "the sign-in button");
            Assert.DoesNotContain("Anna Berg", app.Host.Texts());
        }

        [Fact]
        public void AStoredSignInWithoutWorkspaceStartsSignedOut()
        {
            // Sign-in data is kept but workspace_id is removed from preferences. The app then
            // starts signed out and clears current_uid in auth.json.
            using var app = new TestApp(x =>
            {
                x.SignedIn();
                x.ChangeJson("preferences.json", y => y.Remove("workspace_id"));
            }).Start();
            app.WaitForPage<DashboardPage>();

            app.WaitUntil(() => app.Host.Texts().Contains("Sign in"), "the sign-in button");
            app.WaitUntil(() => app.ReadJson("auth.json")["current_uid"] == null, "the sign-out");
        }

        [Fact]
        public void RemoteConfigIsFetchedAtStartAndAFailingFetchIsOnlyLogged()
        {
            // The faq URL is changed in remote_config.json before start. The test then waits until
            // the changed value appears in remote_config_activated.json, which is what the faq
            // page uses.
            using var app = new TestApp(x => x.ChangeJson("remote_config.json", y => y["url_webview_faq"] = "http://127.0.0.1/faq-changed")).Start();
            app.WaitUntil(() => (string)app.ReadJson("remote_config_activated.json")["url_webview_faq"] == "http://127.0.0.1/faq-changed", "the fetch");
            app.Host.Press("faq");
            app.WaitForPage<WebPage>();
            Assert.Equal("http://127.0.0.1/faq-changed", app.ViewModel<UI.Features.Web.ViewModels.WebViewModel>().Url);

            // A second app gets remote config that is not valid JSON; the failure only shows up in
            // the log, and no dialog is left pending.
            using var broken = new TestApp(x => File.WriteAllText(Path.Combine(x.Data, "remote_config.json"), "{ broken")).Start();
            broken.WaitForLog("Fetching and activating remote config failed", "the logged failure");
            Assert.False(broken.Host.TryTakeDialog(out _));
        }

        /// <summary>
        /// Accept must turn analytics on and Decline must turn it off, both in preferences and in
        /// the analytics collection flag.
        /// </summary>
        [Theory]
        [InlineData("Accept", true)]
        [InlineData("Decline", false)]
        public void TheOptInDialogOfTheFirstStartSetsAnalytics(string answer, bool enabled)
        {
            // optInAnswered false leaves the first-start opt-in dialog to be shown, with its
            // buttons in the order checked below.
            using var app = new TestApp(optInAnswered: false).Start();
            var dialog = app.NextDialog();
            Assert.Equal(new[] { "Accept", "Privacy policy", "Decline" }, dialog.Buttons);
            dialog.Answer(answer);

            // did_show_analytics_opt_in_dialog is awaited first, so the enabled flags read after
            // it already hold the answer.
            app.WaitUntil(() => (bool?)app.ReadJson("preferences.json")["did_show_analytics_opt_in_dialog"] == true, "the answer stored");
            Assert.Equal(enabled, (bool)app.ReadJson("preferences.json")["is_analytics_enabled"]);
            Assert.Equal(enabled, (bool)app.ReadJson("analytics.json")["collection_enabled"]);
        }

        [Fact]
        public void ThePrivacyPolicyOfTheOptInDialogShowsItsPageAndThenTheDialogAgain()
        {
            // Choosing the privacy policy opens RemoteHtmlPage with the policy HTML. Closing it
            // returns to the dashboard, where the opt-in dialog titled "Help us improve" is shown
            // again.
            using var app = new TestApp(optInAnswered: false).Start();
            app.NextDialog().Answer("Privacy policy");
            app.WaitForPage<RemoteHtmlPage>();
            Assert.Contains("<h1>Privacy policy</h1>", app.ViewModel<UI.Features.Web.ViewModels.RemoteHtmlViewModel>().Html);

            app.Host.Press("close");
            app.WaitForPage<DashboardPage>();
            app.NextDialog("Help us improve");
        }

        [Fact]
        public void TheFeedbackPageOpensOnceWhenTheFirstOpenIsOlderThanTheThreshold()
        {
            // A first start stores first_open_time and stays on the dashboard, so a fresh install
            // gets no feedback page.
            using var first = new TestApp().Start();
            first.WaitUntil(() => first.ReadJson("preferences.json")["first_open_time"] != null, "the first open time");
            Assert.IsType<DashboardPage>(first.Host.CurrentPage);

            // A first open three days back is past the threshold. With a feedback URL in remote
            // config, the start opens the WebPage at that URL and sets
            // did_show_feedback_via_trigger.
            using var later = new TestApp(x =>
            {
                x.SetPreference("first_open_time", DateTimeOffset.Now.AddDays(-3).ToUnixTimeMilliseconds());
                x.ChangeJson("remote_config.json", y => y["url_webview_feedback_via_trigger"] = "http://127.0.0.1/feedback");
            }).Start();
            later.WaitForPage<WebPage>();
            Assert.Equal("http://127.0.0.1/feedback", later.ViewModel<UI.Features.Web.ViewModels.WebViewModel>().Url);
            later.WaitUntil(() => (bool?)later.ReadJson("preferences.json")["did_show_feedback_via_trigger"] == true, "the flag");
        }

        [Fact]
        public void TheMigrationMovesOldSessionsIntoTheDefaultBoardOnce()
        {
            // At migration version 0, a session stored directly under the workspace is moved under
            // the default board and default group with its title. Its old path is removed, and
            // migration_version becomes 1.
            using var app = new TestApp(x =>
            {
                x.SignedIn();
                x.SetPreference("migration_version", 0);
                x.ChangeJson("firestore.json", y => y["workspaces/anna@example.com/sessions/s1"] = new JObject { ["title"] = "Old" });
            }).Start();

            app.WaitUntil(() => (long?)app.ReadJson("preferences.json")["migration_version"] == 1, "the migration");
            var store = app.ReadJson("firestore.json");
            Assert.Equal("Old", (string)store["workspaces/anna@example.com/boards/default/groups/default/sessions/s1"]["title"]);
            Assert.Null(store["workspaces/anna@example.com/sessions/s1"]);
        }

        [Fact]
        public void AFailedMigrationShowsItsErrorAndKeepsTheVersion()
        {
            // A board whose creation_date cannot be read as a date makes the migration fail. The
            // "Update failed" dialog names the starting version, and migration_version stays 0, so
            // the migration can run again.
            using var app = new TestApp(x =>
            {
                x.SignedIn();
                x.SetPreference("migration_version", 0);
                x.ChangeJson("firestore.json", y => y["workspaces/anna@example.com/boards/b9"] = new JObject { ["creation_date"] = "no date" });
            }).Start();

            var dialog = app.NextDialog("Update failed");
            Assert.StartsWith("Your data could not be updated from version 0: ", dialog.Message);
            Assert.Equal(0, (long)app.ReadJson("preferences.json")["migration_version"]);
        }
    }
}
