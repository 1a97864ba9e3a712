/*
 * Tests the e-mail link sign-in. The e-mail step checks the shop's customer list: a new address
 * asks for first and last name before the link is sent, while a known customer gets the link at
 * once. Sent links land in the "signin-link" outbox, and a test finishes the sign-in either by
 * starting the app again with the link or by passing it to ReceiveLink. Continue and Send stay
 * disabled until their input is valid, and shop failures, a wrong shop token and reused or
 * misaddressed links each end in an error dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belnono.UI.Features.Account.ViewModels;
using Belnono.UI.Features.Account.Views;
using Belnono.UI.Features.Dashboard.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace Belnono.Tests
{
    public class LinkSignInTests
    {
        static void OpenSignIn(TestApp app)
        {
            app.WaitForPage<DashboardPage>();
            // Remote config is awaited first because the sign-in steps use values from it, such as
            // auth_token_crm.
            app.WaitForRemoteConfig();
            app.Host.Press("Sign in");
            app.WaitForPage<SimpleSignInPage>();
        }

        /// <summary>
        /// Runs the new-customer path for the given address and returns the last line of the newest
        /// outbox entry, which holds the link.
        /// </summary>
        static string SendLinkAsNewCustomer(TestApp app, string email)
        {
            OpenSignIn(app);
            app.Host.Enter("E-mail", email);
            app.Host.Press("Continue");
            app.WaitUntil(() => app.Host.Texts().Contains("You are new here. Please enter your first and last name."), "the name entries");
            app.Host.Enter("First name", "Anna");
            app.Host.Enter("Last name", "Berg");
            app.Host.Press("Send sign-in link");
            app.NextDialog("Check your inbox");
            return app.Outbox("signin-link").Last().Split('\n').Last();
        }

        /// <summary>
        /// Seeds the shop with one customer for the given address, so that address counts as known
        /// on Continue.
        /// </summary>
        static void AddShopCustomer(TestApp app, string email) =>
            File.WriteAllText(Path.Combine(app.Data, "shop", "customers.json"),
                              new JArray(new JObject { ["id"] = 7, ["email"] = email, ["first_name"] = "Bo", ["last_name"] = "Shop", ["avatar_url"] = "http://127.0.0.1/bo.png" }).ToString());

        [Fact]
        public void ANewUserSignsInWithTheLinkOfTheOutbox()
        {
            // Analytics is on so that user_registered can be found in analytics.log after the
            // sign-in.
            using var first = new TestApp(x => x.SetPreference("is_analytics_enabled", true)).Start();
            var link = SendLinkAsNewCustomer(first, "anna@example.com");
            first.WaitForPage<DashboardPage>();
            // The address the link was sent to is kept as sign_in_link_email, and a returning link
            // is checked against it.
            Assert.Equal("anna@example.com", (string)first.ReadJson("preferences.json")["sign_in_link_email"]);
            // Stopping and starting again with the link stands for opening the app from the mail.
            first.Host.Stop();

            var second = first.Start(link);
            second.WaitUntil(() => second.Host.Texts().Contains("Anna Berg"), "the user's name");
            var user = second.ReadJson("firestore.json").Properties().Single(x => x.Name.StartsWith("users/")).Value;
            // No shop customer was seeded, so the newly created one has id 1, which is stored on
            // the user document as wp_customer_id.
            Assert.Equal(1, (long)user["wp_customer_id"]);
            // The workspace id is set to the signed-in address.
            Assert.Equal("anna@example.com", (string)second.ReadJson("preferences.json")["workspace_id"]);
            Assert.Contains("user_registered", File.ReadAllText(Path.Combine(second.Data, "analytics.log")));
            Assert.DoesNotContain("Sign in", second.Host.Texts());
        }

        [Fact]
        public void ContinueNeedsAValidEmailAndAKnownCustomerGetsTheLinkAtOnce()
        {
            using var app = new TestApp(x => AddShopCustomer(x, "bo@example.com")).Start();
            OpenSignIn(app);
            var continueButton = app.Host.Elements().OfType<Button>().Single(x => x.Text == "Continue");
            // An address without a dot in its domain keeps Continue disabled. The command only
            // turns on once a full address is entered.
            app.Host.Enter("E-mail", "bo@example");
            Assert.False(app.Host.OnMain(() => continueButton.Command.CanExecute(null)));
            app.Host.Enter("E-mail", "bo@example.com");
            app.WaitUntil(() => continueButton.Command.CanExecute(null), "continue enabled");

            // A known customer skips the name step, and the link goes straight to that address
            // before the app returns to the dashboard.
            app.Host.Press("Continue");
            app.NextDialog("Check your inbox");
            Assert.StartsWith("To: bo@example.com", app.Outbox("signin-link").Single());
            app.WaitForPage<DashboardPage>();
        }

        [Fact]
        public void SendingNeedsBothNamesAndAShopFailureLeavesThePageOpen()
        {
            using var app = new TestApp().Start();
            OpenSignIn(app);
            app.Host.Enter("E-mail", "anna@example.com");
            app.Host.Press("Continue");
            app.WaitUntil(() => app.Host.Texts().Contains("Send sign-in link"), "the send button");
            var send = app.Host.Elements().OfType<Button>().Single(x => x.Text == "Send sign-in link");
            // Send stays disabled with only a first name and needs the last name as well.
            app.Host.Enter("First name", "Anna");
            Assert.False(app.Host.OnMain(() => send.Command.CanExecute(null)));
            app.Host.Enter("Last name", "Berg");
            app.WaitUntil(() => send.Command.CanExecute(null), "send enabled");

            // With the shop stopped, Continue for another address fails. The command runs with an
            // error handler, and the page stays open under the error dialog.
            app.Shop.StopAsync().GetAwaiter().GetResult();
            var viewModel = app.ViewModel<SimpleSignInViewModel>();
            app.Host.OnMain(() => viewModel.Email = "other@example.com");
            app.Host.OnMain(() => viewModel.ContinueCommand.Execute().Subscribe(_ => { }, _ => { }));
            app.NextDialog("Something went wrong");
            Assert.IsType<SimpleSignInPage>(app.Host.CurrentPage);
        }

        [Fact]
        public void AWrongShopTokenEndsInTheErrorDialog()
        {
            // A wrong auth_token_crm makes the shop reject the call, and the error dialog's
            // message carries HTTP status 401.
            using var app = new TestApp(x => x.ChangeJson("remote_config.json", y => y["auth_token_crm"] = "wrong")).Start();
            OpenSignIn(app);
            app.Host.Enter("E-mail", "anna@example.com");
            app.Host.Press("Continue");
            var dialog = app.NextDialog();
            Assert.Equal("Something went wrong", dialog.Title);
            Assert.Contains("401", dialog.Message);
            Assert.IsType<SimpleSignInPage>(app.Host.CurrentPage);
        }

        [Fact]
        public void ALinkSentToAnotherEmailOrUsedASecondTimeSignsNobodyIn()
        {
            using var app = new TestApp().Start();
            var link = SendLinkAsNewCustomer(app, "anna@example.com");
            // Swapping the stored address makes the link fail, and no one is signed in.
            app.SetPreference("sign_in_link_email", "eve@example.com");
            app.Host.ReceiveLink(link);
            app.NextDialog("Something went wrong");
            Assert.Null(app.ReadJson("auth.json")["current_uid"]);

            // With the right address back, the link is received while the record page is open. It
            // still signs the user in, and the new user is migrated to version 1.
            app.SetPreference("sign_in_link_email", "anna@example.com");
            app.Host.ReceiveLink("record");
            app.WaitForPage<UI.Features.Record.Views.RecordPage>();
            app.Host.ReceiveLink(link);
            app.WaitUntil(() => app.ReadJson("auth.json")["current_uid"] != null, "the sign-in by a received link");
            app.WaitUntil(() => (long?)app.ReadJson("preferences.json")["migration_version"] == 1, "the migration of the new user");
            // Removing current_uid signs out, and a restart with the same link then fails, so a
            // link works once.
            app.ChangeJson("auth.json", x => x.Remove("current_uid"));
            app.Host.Stop();

            var again = app.Start(link);
            again.NextDialog("Something went wrong");
            Assert.Null(again.ReadJson("auth.json")["current_uid"]);
        }

        [Fact]
        public void TheProgressFlagsFollowTheRunningCommands()
        {
            using var app = new TestApp().Start();
            OpenSignIn(app);
            var viewModel = app.ViewModel<SimpleSignInViewModel>();
            var seen = new List<bool>();
            // Every change of ShowsProgressIndicator is recorded, so a brief true is caught even
            // though the flag is false again by the time the wait ends.
            viewModel.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(SimpleSignInViewModel.ShowsProgressIndicator))
                {
                    seen.Add(viewModel.ShowsProgressIndicator);
                }
            };
            app.Host.Enter("E-mail", "anna@example.com");
            app.Host.Press("Continue");
            app.WaitUntil(() => viewModel.ShowsNameViews, "the name entries");
            // After Continue the name views replace the e-mail views, and the progress flag was
            // true at some point before ending false.
            app.WaitUntil(() => !viewModel.ShowsProgressIndicator, "the end of progress");
            Assert.Contains(true, seen);
            Assert.False(viewModel.ShowsEmailViews);
        }
    }
}
