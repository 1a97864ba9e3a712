/*
 * Checks that a plain, signed-out start shows the dashboard with a DashboardViewModel bound and
 * prints the page name to the collected output.
 */
using Belnono.Host;
using Belnono.UI.Features.Dashboard.ViewModels;
using Belnono.UI.Features.Dashboard.Views;
using Xunit;

namespace Belnono.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheStartShowsTheDashboardWithItsViewModel()
        {
            using var app = new TestApp().Start();
            app.WaitForPage<DashboardPage>();

            Assert.IsType<DashboardViewModel>(app.ViewModel<DashboardViewModel>());
            Assert.Contains("page: DashboardPage", app.Output);
        }
    }
}
