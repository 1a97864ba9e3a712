/*
 * Tests the settings view reached from the dashboard. It covers sign-out and its cleanup of token,
 * preferences, auth and analytics log; the analytics switch and its effect on tracking; the
 * feedback and log mails written to the outbox; and the privacy-policy page fed from remote
 * config. OpenSettings returns the SettingsView's view model once it is bound. The results are
 * checked in the app's JSON and log files under Data.
 */
using System.IO;
using System.Linq;
using Belnono.UI.Common.Services.Analytics;
using Belnono.UI.Features.Dashboard.Views;
using Belnono.UI.Features.Settings.ViewModels;
using Belnono.UI.Features.Settings.Views;
using Belnono.UI.Features.Web.ViewModels;
using Belnono.UI.Features.Web.Views;
using Plugin.Firebase.Analytics;
using Xamarin.Forms;
using Xunit;

namespace Belnono.Tests
{
    public class SettingsTests
    {
        static SettingsViewModel OpenSettings(TestApp app)
        {
            app.WaitForPage<DashboardPage>();
            app.Host.Press("settings");
            // The view can appear before its ViewModel is set, so the wait checks both; Single
            // then requires exactly one SettingsView.
            app.WaitUntil(() => app.Host.Elements().OfType<SettingsView>().Any(x => x.ViewModel != null), "the settings");
            return app.Host.Elements().OfType<SettingsView>().Single().ViewModel;
        }

        [Fact]
        public void SignOutUnregistersTheTokenAndForgetsTheUser()
        {
            using var app = new TestApp(x =>
            {
                x.SignedIn();
                // Analytics is on, so the sign-out event reaches analytics.log; the stored sign-in
                // link e-mail is set so the test can check that sign-out clears it.
                x.SetPreference("is_analytics_enabled", true);
                x.SetPreference("sign_in_link_email", "anna@example.com");
            }).Start();
            var viewModel = OpenSettings(app);
            app.WaitUntil(() => app.Host.Texts().Contains("Anna Berg") && app.Host.Texts().Contains("Sign out"), "the user row");
            // Sign-out must remove a token, so the test first waits for the app to register one
            // under users/u1.
            app.WaitUntil(() => app.ReadJson("firestore.json")["users/u1"]["fcm_tokens"]?.Any() == true, "the registered token");
            var progress = new System.Collections.Generic.List<bool>();
            viewModel.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(SettingsViewModel.ShowsProgressIndicator))
                {
                    progress.Add(viewModel.ShowsProgressIndicator);
                }
            };
            app.Host.Press("logout");

            app.WaitUntil(() => app.Host.Texts().Contains("Sign in"), "the sign-in button");
            Assert.DoesNotContain("Sign out", app.Host.Texts());
            Assert.Contains(true, progress);
            // The fcm_tokens array stays on the user document but is emptied.
            Assert.Empty(app.ReadJson("firestore.json")["users/u1"]["fcm_tokens"]);
            var preferences = app.ReadJson("preferences.json");
            Assert.Null(preferences["workspace_id"]);
            Assert.Null(preferences["sign_in_link_email"]);
            Assert.Null(app.ReadJson("auth.json")["current_uid"]);
            Assert.Contains("user_signed_out", File.ReadAllText(Path.Combine(app.Data, "analytics.log")));
        }

        [Fact]
        public void TheAnalyticsSwitchShowsAndSetsTheChoice()
        {
            // Signed out here, with only the analytics preference set.
            using var app = new TestApp(x => x.SetPreference("is_analytics_enabled", true)).Start();
            OpenSettings(app);
            var analyticsSwitch = app.Host.Elements().OfType<Switch>().Single();
            Assert.True(app.Host.OnMain(() => analyticsSwitch.IsToggled));

            // The tap on settings is tracked, so analytics.log appears once tracking is on.
            app.WaitUntil(() => File.Exists(Path.Combine(app.Data, "analytics.log")), "the tracked tap on settings");
            // A separate AnalyticsService, wired in the test to a Firebase tracker, checks that an
            // end-timed event is logged with its elapsedTime.
            var analytics = new AnalyticsService(true);
            new FirebaseAnalyticsTracker(analytics, CrossFirebaseAnalytics.Current);
            analytics.TrackEvent(AnalyticsEvent.AsBeginTimed("timed_upload"));
            analytics.TrackEvent(AnalyticsEvent.AsEndTimed("timed_upload"));
            Assert.Contains(" timed_upload elapsedTime=", File.ReadAllText(Path.Combine(app.Data, "analytics.log")));
            // Turning the switch off persists at once, both to preferences.json and to
            // collection_enabled in analytics.json, and the later faq tap is not logged.
            app.Host.OnMain(() => analyticsSwitch.IsToggled = false);
            Assert.False((bool)app.ReadJson("preferences.json")["is_analytics_enabled"]);
            Assert.False((bool)app.ReadJson("analytics.json")["collection_enabled"]);
            app.Host.Press("faq");
            app.WaitForPage<WebPage>();
            Assert.DoesNotContain("dashboard_tap_faq", File.ReadAllText(Path.Combine(app.Data, "analytics.log")));
        }

        [Fact]
        public void FeedbackAndLogMailsGoToTheOutbox()
        {
            using var app = new TestApp(x => x.SignedIn()).Start();
            var viewModel = OpenSettings(app);
            var logs = Path.Combine(app.Data, "logs");
            // Waits until a log file in Data/logs holds this entry, so the folder exists and
            // already has the app's own file before the test adds more.
            app.WaitForLog("FCM token was registered", "the app's log entry");
            // The version label text, which is checked on the view model and later pressed to send
            // the log mail.
            var version = $"Version {Xamarin.Essentials.VersionTracking.CurrentVersion} ({Xamarin.Essentials.VersionTracking.CurrentBuild})";
            Assert.Equal(version, viewModel.VersionText);

            app.Host.Press("Send feedback");
            app.WaitUntil(() => app.Outbox("mail").Length == 1, "the feedback mail");
            var mail = app.Outbox("mail").Single();
            // The mail opens with recipient, subject and format headers, and a footer carries the
            // version, device and connection.
            Assert.StartsWith("To: feedback@belnono.app\nSubject: Feedback\nFormat: PlainText", mail);
            Assert.Contains($"--\n{version}\nDevice: ", mail);
            Assert.Contains($"Device: {Xamarin.Essentials.DeviceInfo.Model}", mail);
            Assert.Contains("Connection: WiFi", mail);

            // Six more log files with names that sort by day, so with the app's own file the
            // folder holds seven and only the last five in name order are attached.
            foreach (var day in new[] { "2026-01-01", "2026-01-02", "2026-01-03", "2026-01-04", "2026-01-05", "2026-01-06" })
            {
                File.WriteAllText(Path.Combine(logs, $"log-{day}.txt"), day);
            }
            app.Host.Press(version);
            app.WaitUntil(() => app.Outbox("mail").Length == 2, "the log mail");
            var logMail = app.Outbox("mail").Last();
            // The expected attachments are the last five names in sorted order; the app's current
            // log is among them and the oldest written name is not.
            var lastFive = Directory.GetFiles(logs).Select(Path.GetFileName).OrderBy(x => x).TakeLast(5);
            Assert.Contains($"Attachments: {string.Join(", ", lastFive)}\n", logMail);
            Assert.Contains($"log-{System.DateTime.Now:yyyy-MM-dd}.txt", logMail);
            Assert.DoesNotContain("log-2026-01-01.txt", logMail);
            Assert.Contains("Subject: Belnono Log Output", logMail);
        }

        [Fact]
        public void ThePrivacyPolicyOpensTheRemoteHtmlAndClosesAgain()
        {
            // Puts the policy HTML into the remote config before the start, then waits for
            // activation, so the page shows it and not the default.
            using var app = new TestApp(x => x.ChangeJson("remote_config.json", y => y["html_privacy_policy"] = "<p>Console policy</p>")).Start();
            app.WaitForRemoteConfig();
            OpenSettings(app);
            app.Host.Press("Privacy policy");
            app.WaitForPage<RemoteHtmlPage>();
            Assert.Equal("<p>Console policy</p>", app.ViewModel<RemoteHtmlViewModel>().Html);
            // The WebView's source must carry the same HTML as the view model.
            Assert.Equal("<p>Console policy</p>", app.Host.OnMain(() => ((HtmlWebViewSource)app.Host.Elements().OfType<WebView>().Single().Source).Html));
            app.Host.Press("close");
            app.WaitForPage<DashboardPage>();

            app.Host.Press("Privacy policy");
            app.WaitForPage<RemoteHtmlPage>();
            // Back on the page's view model must return true and lead to the dashboard, as close
            // does.
            Assert.True(app.Host.OnMain(() => app.ViewModel<RemoteHtmlViewModel>().OnBackButtonPressed()));
            app.WaitForPage<DashboardPage>();
        }
    }
}
