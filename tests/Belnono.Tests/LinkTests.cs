/*
 * Tests routes reached from outside the dashboard's own buttons: the faq web page with its close
 * button and back handling, deep links given at start or received while running, and tapped
 * notifications. Links are route strings such as "record" or "remote_html?…", passed to Start or
 * to app.Host.ReceiveLink.
 */
using System.Collections.Generic;
using Belnono.UI.Features.Dashboard.Views;
using Belnono.UI.Features.Record.Views;
using Belnono.UI.Features.Web.ViewModels;
using Belnono.UI.Features.Web.Views;
using Xunit;

namespace Belnono.Tests
{
    public class LinkTests
    {
        [Fact]
        public void TheFaqIconOpensTheFaqPageAndCloseAndBackReturn()
        {
            using var app = new TestApp(x => x.ChangeJson("remote_config.json", y => y["url_webview_faq"] = "http://127.0.0.1/faq")).Start();
            app.WaitForPage<DashboardPage>();
            app.WaitForRemoteConfig();
            app.Host.Press("faq");
            app.WaitForPage<WebPage>();
            Assert.Equal("http://127.0.0.1/faq", app.ViewModel<WebViewModel>().Url);
            app.Host.Press("close");
            app.WaitForPage<DashboardPage>();

            app.Host.Press("faq");
            app.WaitForPage<WebPage>();
            // OnBackButtonPressed returns true, as the view model handles back itself, and it goes
            // back to the dashboard.
            Assert.True(app.Host.OnMain(() => app.ViewModel<WebViewModel>().OnBackButtonPressed()));
            app.WaitForPage<DashboardPage>();
        }

        [Fact]
        public void ALinkAtStartOrWhileRunningIsARouteAndTheSameLinkTwiceCountsOnce()
        {
            // A start link naming the remote_html route with key html_privacy_policy shows the
            // HTML stored under that remote config key.
            using var app = new TestApp(x => x.SignedIn()).Start("remote_html?html_remote_config_key=html_privacy_policy");
            app.WaitForPage<RemoteHtmlPage>();
            Assert.Contains("Privacy policy", app.ViewModel<RemoteHtmlViewModel>().Html);
            app.Host.Press("close");
            app.WaitForPage<DashboardPage>();

            app.Host.ReceiveLink("record");
            app.WaitForPage<RecordPage>();
            app.Host.OnMain(() => app.Host.Shell.GoToAsync(".."));
            app.WaitForPage<DashboardPage>();
            // The same "record" link a second time is ignored, and the dashboard is still shown
            // after half a second.
            app.Host.ReceiveLink("record");
            System.Threading.Thread.Sleep(500);
            Assert.IsType<DashboardPage>(app.Host.CurrentPage);

            // An unknown route is only logged. After that different link, "record" navigates
            // again.
            app.Host.ReceiveLink("nowhere");
            app.WaitForLog("route for: nowhere", "the failed route");
            app.Host.ReceiveLink("record");
            app.WaitForPage<RecordPage>();
        }

        [Fact]
        public void ATappedNotificationWithAPathNavigatesThereAndOneWithoutDoesNothing()
        {
            using var app = new TestApp(x => x.SignedIn()).Start();
            app.WaitForPage<DashboardPage>();
            // A tapped notification without dynamic_link_path changes nothing, while one that has
            // it navigates to that route.
            app.Host.TapNotification(new Dictionary<string, string> { ["campaign"] = "winter" });
            System.Threading.Thread.Sleep(300);
            Assert.IsType<DashboardPage>(app.Host.CurrentPage);

            app.Host.TapNotification(new Dictionary<string, string> { ["dynamic_link_path"] = "record" });
            app.WaitForPage<RecordPage>();
        }
    }
}
