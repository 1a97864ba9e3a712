/*
 * Drives the sign-in page end to end through the host app. Each test starts a TestApp whose data
 * folder holds one workspace with prefix acme and two accounts, one with a password and one
 * without. It opens the sign-in page through a link and walks the carousel by entering the
 * workspace prefix and then an e-mail. The assertions read the app's JSON files back, mainly
 * current_uid in auth.json and workspace_id in preferences.json, and the outbox, to see what the
 * app stored or sent. StartOnSignIn must run before EnterEmail, because EnterEmail expects the
 * workspace field to be on screen.
 */
using System;
using System.IO;
using System.Linq;
using Belnono.UI.Common.Services.Auth;
using Belnono.UI.Features.Account.ViewModels;
using Belnono.UI.Features.Account.Views;
using Belnono.UI.Features.Dashboard.Views;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Belnono.Tests
{
    public class PasswordSignInTests
    {
        /// <summary>
        /// The label pressed to move the carousel on; the workspace step and the e-mail step both
        /// use it.
        /// </summary>
        const string Continue = "arrow_long_right";

        static TestApp StartOnSignIn(Action<TestApp> prepare = null)
        {
            var app = new TestApp(x =>
            {
                // The workspace document that the prefix step looks up: typing its url_prefix acme
                // leads to the heading built from its title, Sign in to Acme.
                x.ChangeJson("firestore.json", y => y["workspaces/acme"] = new JObject { ["title"] = "Acme", ["url_prefix"] = "acme" });
                // Replaces auth.json so that u9 has a password and u8 has none, which makes the
                // sign-in method differ by e-mail.
                x.WriteJson("auth.json", new JObject
                {
                    ["accounts"] = new JArray(new JObject { ["uid"] = "u9", ["email"] = "carl@acme.com", ["password"] = "secret" },
                                              new JObject { ["uid"] = "u8", ["email"] = "dora@acme.com" })
                });
                // Runs after the defaults, so a test can add or override files before the app
                // starts.
                prepare?.Invoke(x);
            }).Start();
            app.WaitForPage<DashboardPage>();
            // Until the remote config is activated, the app uses its default config, which names
            // no shop; the sign-in steps depend on it.
            app.WaitForRemoteConfig();
            // The link is only delivered after the dashboard is up, so the sign-in page opens over
            // it.
            app.Host.ReceiveLink("signin");
            app.WaitForPage<SignInPage>();
            return app;
        }

        /// <summary>
        /// Fills the workspace and e-mail steps and returns the page's view model once the carousel
        /// is at position 2, the last step. Position 0 is the workspace step.
        /// </summary>
        static SignInViewModel EnterEmail(TestApp app, string email)
        {
            app.Host.Enter("workspace", "acme");
            app.Host.Press(Continue);
            app.WaitUntil(() => app.Host.Texts().Contains("Sign in to Acme"), "step 1");
            app.Host.Enter("E-mail", email);
            app.Host.Press(Continue);
            // Read after the press, so the binding context is the sign-in page's, and the wait
            // below polls its CarouselPosition.
            var viewModel = app.ViewModel<SignInViewModel>();
            app.WaitUntil(() => viewModel.CarouselPosition == 2, "step 2");
            return viewModel;
        }

        [Fact]
        public void AnAccountWithAPasswordSignsInThroughTheWorkspace()
        {
            using var app = StartOnSignIn();
            EnterEmail(app, "carl@acme.com");
            Assert.Contains("Sign in with your password", app.Host.Texts());
            app.Host.Enter("Password", "secret");
            app.Host.Press("Sign in");

            app.WaitForPage<DashboardPage>();
            Assert.Equal("u9", (string)app.ReadJson("auth.json")["current_uid"]);
            // After a password sign-in, the stored workspace_id is the account's e-mail and not
            // the prefix; the link flow in a later test stores acme instead.
            Assert.Equal("carl@acme.com", (string)app.ReadJson("preferences.json")["workspace_id"]);
        }

        [Fact]
        public void AnUnknownPrefixShowsWorkspaceNotFoundAndStays()
        {
            using var app = StartOnSignIn();
            app.Host.Enter("workspace", "nope");
            app.Host.Press(Continue);

            app.NextDialog("Workspace not found");
            // Position 0 and no workspace_id show that an unknown prefix neither advances the
            // carousel nor persists anything.
            Assert.Equal(0, app.ViewModel<SignInViewModel>().CarouselPosition);
            Assert.Null(app.ReadJson("preferences.json")["workspace_id"]);
        }

        [Fact]
        public void AWrongPasswordShowsTheErrorAndStays()
        {
            using var app = StartOnSignIn();
            EnterEmail(app, "carl@acme.com");
            app.Host.Enter("Password", "wrong");
            app.Host.Press("Sign in");

            app.NextDialog("Something went wrong");
            Assert.IsType<SignInPage>(app.Host.CurrentPage);
            // current_uid stays absent, since the auth.json written in StartOnSignIn has none.
            Assert.Null(app.ReadJson("auth.json")["current_uid"]);
        }

        [Fact]
        public void TheSignInMethodDecidesTheLastStep()
        {
            // Three separate app runs, one per method: dora has an account without a password
            // (MagicLink), eric exists only in the shop's customers.json (Password), and fay is
            // unknown (Register).
            using (var app = StartOnSignIn())
            {
                Assert.Equal(SignInMethod.MagicLink, EnterEmail(app, "dora@acme.com").SignInMethod);
                // The link is sent without any press, just by reaching the last step.
                app.WaitUntil(() => app.Outbox("signin-link").Length == 1, "the link sent by itself");
                app.WaitUntil(() => app.Host.Texts().Contains("We sent you a sign-in link. Open it on this device."), "the link view");
                // Waits a moment after the view appeared and then checks that no second link was
                // sent.
                System.Threading.Thread.Sleep(300);
                Assert.Single(app.Outbox("signin-link"));

                // Closing from the link view keeps the workspace acme in preferences, unlike
                // closing outside the link flow in the last test.
                app.Host.Press("close");
                app.WaitForPage<DashboardPage>();
                Assert.Equal("acme", (string)app.ReadJson("preferences.json")["workspace_id"]);
            }
            // Writes the shop's customer list under Data/shop before the start; TestApp creates
            // the shop server on the same Data folder.
            using (var app = StartOnSignIn(x => File.WriteAllText(Path.Combine(x.Data, "shop", "customers.json"),
                                                                   "[{\"id\": 3, \"email\": \"eric@acme.com\"}]")))
            {
                Assert.Equal(SignInMethod.Password, EnterEmail(app, "eric@acme.com").SignInMethod);
            }
            using (var app = StartOnSignIn())
            {
                Assert.Equal(SignInMethod.Register, EnterEmail(app, "fay@acme.com").SignInMethod);
                app.WaitUntil(() => app.Host.Texts().Contains("Register with a password"), "the register view");
                // For Register, the link is sent only on this press, not on reaching the step as
                // for MagicLink.
                app.Host.Press("Send sign-in link");
                app.WaitUntil(() => app.Outbox("signin-link").Length == 1, "the link");
                app.WaitUntil(() => app.Host.Texts().Contains("We sent you a sign-in link. Open it on this device."), "the link view");

                app.Host.Press("close");
                app.WaitForPage<DashboardPage>();
                Assert.Equal("acme", (string)app.ReadJson("preferences.json")["workspace_id"]);
            }
        }

        [Fact]
        public void CloseOutsideTheLinkFlowForgetsTheWorkspaceAndBackIsHandled()
        {
            using var app = StartOnSignIn();
            var viewModel = EnterEmail(app, "carl@acme.com");
            // OnBackButtonPressed must return true and take the app from sign-in back to the
            // dashboard.
            Assert.True(app.Host.OnMain(() => viewModel.OnBackButtonPressed()));
            app.WaitForPage<DashboardPage>();

            app.Host.ReceiveLink("signin?again=1");
            app.WaitForPage<SignInPage>();
            app.Host.Enter("workspace", "acme");
            app.Host.Press(Continue);
            // Waits until the prefix step has persisted workspace_id, so the later wait proves
            // that close removed it.
            app.WaitUntil(() => app.ReadJson("preferences.json")["workspace_id"] != null, "the stored workspace");
            app.Host.Press("close");
            app.WaitForPage<DashboardPage>();
            app.WaitUntil(() => app.ReadJson("preferences.json")["workspace_id"] == null, "the forgotten workspace");
        }
    }
}
