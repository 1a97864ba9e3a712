/*
 * Drives the boards view, the groups view and the workspace, user and board repositories against a
 * TestApp whose firestore.json is seeded before Start; each test runs its own app, disposed by
 * using. The view tests wait for the view model to load and check newest-first order by
 * creation_date. They then select rows through the view's single CollectionView and collect what
 * the selection observable emits. Finally they delete a document through a fresh repository and
 * wait for the live list to shrink. UI work goes through app.Host.OnMain, while waits and
 * assertions run on the test thread. The last test checks that adding the same user twice stores
 * one entry and that the default board check sees a document added later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Belnono.UI.Common.Models;
using Belnono.UI.Common.Models.Sessions;
using Belnono.UI.Common.Repositories;
using Belnono.UI.Common.Services.Preferences;
using Belnono.UI.Features.Boards.Views;
using Belnono.UI.Features.Groups.Views;
using Newtonsoft.Json.Linq;
using Plugin.Firebase.Firestore;
using Xamarin.Forms;
using Xunit;

namespace Belnono.Tests
{
    public class BoardsAndGroupsTests
    {
        const string Workspace = "workspaces/anna@example.com";

        /// <summary>
        /// creation_date is January 1 of the given year at UTC midnight, so the seeded years fix
        /// the expected order: b2 (2024) before b1 (2020), and g2 (2022) before g1 (2021).
        /// </summary>
        static JObject Item(string id, string title, int year) =>
            new JObject { ["id"] = id, ["title"] = title, ["creation_date"] = new DateTimeOffset(year, 1, 1, 0, 0, 0, TimeSpan.Zero) };

        static TestApp StartWithBoards() =>
            new TestApp(x =>
            {
                x.SignedIn();
                x.ChangeJson("firestore.json", y =>
                {
                    y[$"{Workspace}/boards/b1"] = Item("b1", "Old board", 2020);
                    y[$"{Workspace}/boards/b2"] = Item("b2", "New board", 2024);
                    y[$"{Workspace}/boards/b1/groups/g1"] = Item("g1", "Old group", 2021);
                    y[$"{Workspace}/boards/b1/groups/g2"] = Item("g2", "New group", 2022);
                });
            }).Start();

        [Fact]
        public void TheBoardsViewListsNewestFirstLiveAndEmitsEachSelection()
        {
            using var app = StartWithBoards();
            var view = app.Host.OnMain(() => new BoardsView());
            app.WaitUntil(() => view.ViewModel?.Boards?.Count == 2, "the boards");
            Assert.Equal(new[] { "New board", "Old board" }, view.ViewModel.Boards.Select(x => x.Title));
            var selected = new List<Board>();
            using var subscription = view.SelectedBoardTicks.Subscribe(selected.Add);
            // Single throws unless the view's Grid holds exactly one CollectionView.
            var list = app.Host.OnMain(() => ((Grid)view.Content).Children.OfType<CollectionView>().Single());

            var board = view.ViewModel.Boards[1];
            app.Host.OnMain(() => list.SelectedItem = board);
            // The test expects the view to clear its selection after emitting; waiting for that
            // lets the same board be selected again, and the second set must give a second
            // emission of b1.
            app.WaitUntil(() => view.ViewModel.SelectedBoard == null, "the cleared selection");
            app.Host.OnMain(() => list.SelectedItem = board);
            app.WaitUntil(() => selected.Count == 2, "the second selection");
            Assert.All(selected, x => Assert.Equal("b1", x.Id));

            // The delete goes through a separate repository rather than the view, so the list can
            // only shrink if the view follows the store live.
            new BoardsRepository(CrossFirebaseFirestore.Current, new PreferencesService()).DeleteBoard("b2").Wait();
            app.WaitUntil(() => view.ViewModel.Boards.Count == 1, "the deleted board gone");
            Assert.Null(app.ReadJson("firestore.json")[$"{Workspace}/boards/b2"]);
        }

        [Fact]
        public void TheGroupsViewListsTheGroupsOfItsBoardAndEmitsSelections()
        {
            using var app = StartWithBoards();
            var view = app.Host.OnMain(() => new GroupsView("b1"));
            app.WaitUntil(() => view.ViewModel?.Groups?.Count == 2, "the groups");
            Assert.Equal(new[] { "New group", "Old group" }, view.ViewModel.Groups.Select(x => x.Title));
            var selected = new List<Group>();
            using var subscription = view.SelectedGroupTicks.Subscribe(selected.Add);
            var list = app.Host.OnMain(() => ((Grid)view.Content).Children.OfType<CollectionView>().Single());
            // Groups[0] is New group, so the one emission must be g2.
            app.Host.OnMain(() => list.SelectedItem = view.ViewModel.Groups[0]);
            app.WaitUntil(() => view.ViewModel.SelectedGroup == null, "the cleared selection");
            Assert.Equal("g2", selected.Single().Id);

            new GroupsRepository(CrossFirebaseFirestore.Current, new PreferencesService()).DeleteGroup("b1", "g1").Wait();
            app.WaitUntil(() => view.ViewModel.Groups.Count == 1, "the deleted group gone");
        }

        [Fact]
        public void TheWorkspaceGetsAUserOnceAndTheDefaultBoardIsFound()
        {
            using var app = new TestApp(x =>
            {
                x.SignedIn();
                x.ChangeJson("firestore.json", y => y[Workspace] = new JObject { ["title"] = "Anna's", ["url_prefix"] = "anna" });
            }).Start();
            var workspaces = new WorkspacesRepository(CrossFirebaseFirestore.Current);
            var user = new UsersRepository(CrossFirebaseFirestore.Current).GetUser("u1").FirstAsync().Wait();
            workspaces.AddUserToWorkspace("anna@example.com", user).Wait();
            // The second call with the same user must not add a second user_ids entry.
            workspaces.AddUserToWorkspace("anna@example.com", user).Wait();
            var users = (JArray)app.ReadJson("firestore.json")[Workspace]["user_ids"];
            Assert.Equal("anna@example.com", (string)Assert.Single(users)["email"]);
            Assert.Equal("Anna's", workspaces.GetWorkspaceByUrlPrefix("anna").Wait().Title);

            var boards = new BoardsRepository(CrossFirebaseFirestore.Current, new PreferencesService());
            Assert.False(boards.DoesDefaultBoardExist().Wait());
            // This document is added while the app runs, so the same repository instance must read
            // the store again for its answer to turn true.
            app.ChangeJson("firestore.json", y => y[$"{Workspace}/boards/default"] = Item("default", "Default", 2024));
            Assert.True(boards.DoesDefaultBoardExist().Wait());
        }
    }
}
