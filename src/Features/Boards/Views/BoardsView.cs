/*
 * Builds the boards screen in code: a header row with a title and two icon buttons, a hidden
 * search entry, and a vertical list of boards. The list binds its items, selected item and
 * selection-changed command to BoardsViewModel, so a tap writes SelectedBoard and then runs
 * SelectBoardCommand. SelectedBoardTicks turns those selections into a stream for other code,
 * skipping the null that the command writes back.
 */
using System;
using System.Reactive.Linq;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Controls;
using Belnono.UI.Common.Models.Sessions;
using Belnono.UI.Features.Boards.ViewModels;
using Belnono.UI.Resources.Icons;
using ReactiveUI;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.CommunityToolkit.Markup.LeftToRight;
using Xamarin.Forms;
using static Belnono.UI.Resources.Localization;
using static Xamarin.CommunityToolkit.Markup.GridRowsColumns;

namespace Belnono.UI.Features.Boards.Views
{
    public sealed class BoardsView : ContentViewBase<BoardsViewModel>
    {
        public BoardsView() =>
            Build();

        private void Build()
        {
            // Called before Content is assigned, so the view model is set up before the bindings
            // below are created.
            InitializeViewModel();

            Content = new Grid
            {
                RowDefinitions = Rows.Define(
                    (PageRow.Add, Auto),
                    (PageRow.Search, Auto),
                    (PageRow.Collection, Star)
                ),
                ColumnDefinitions = Columns.Define(Star, 40, 40),
                ColumnSpacing = 0,
                RowSpacing = 0,
                Children =
                {
                    // header
                    new Label {Text = LabelBoards.ToUpper(), TextColor = Color.White}.Row(PageRow.Add).Column(0).CenterVertical().Left().Margins(left: 16),
                    new IconButton {Icon = IconRef.Add, IconSize = 28, IconPadding = 8, TintColorBase = Color.Black, TintColorPressed = Color.DarkGray, BackgroundColor = Color.White}.Row(PageRow.Add).Column(1).Margins(bottom: 4),
                    new IconButton {Icon = IconRef.FilterList, IconSize = 28, IconPadding = 8, TintColorBase = Color.Black, TintColorPressed = Color.DarkGray, BackgroundColor = Color.White}.Row(PageRow.Add).Column(2).Margins(bottom: 4),
                    // search
                    new Entry {Placeholder = EntryPlaceholderSearch, TextColor = Color.White, PlaceholderColor = Color.White, IsVisible = false}.Row(PageRow.Search).ColumnSpan(2),
                    // items
                    new CollectionView
                    {
                        ItemTemplate = CreateCollectionViewItemTemplate(),
                        ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) {ItemSpacing = 12},
                        SelectionMode = SelectionMode.Single
                    }
                    .Row(PageRow.Collection)
                    .ColumnSpan(3)
                    .Margins(top: 48)
                    .Bind(ItemsView.ItemsSourceProperty, nameof(ViewModel.Boards))
                    .Bind(SelectableItemsView.SelectedItemProperty, nameof(ViewModel.SelectedBoard))
                    .Bind(SelectableItemsView.SelectionChangedCommandProperty, nameof(ViewModel.SelectBoardCommand))
                }
            };
        }

        /// <summary>
        /// Each item is a two-row grid: title and star icon on top, and a 2-unit-high white divider
        /// below that spans the first two columns. The 42-unit third column holds nothing.
        /// </summary>
        private static DataTemplate CreateCollectionViewItemTemplate() =>
            new(() =>
                new Grid
                {
                    RowDefinitions = Rows.Define(Auto, 2),
                    ColumnDefinitions = Columns.Define(Star, Auto, 42),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Children =
                    {
                        // main tile content
                        new Label {TextColor = Color.White}.Column(0).Margin(8).Bind(Label.TextProperty, nameof(Board.Title)),
                        new IconView {Icon = IconRef.StarOutline, IconSize = 24, TintColor = Color.White}.Column(1),
                        // divider
                        new BoxView {BackgroundColor = Color.White}.Row(1).ColumnSpan(2)
                    }
                });

        /// <summary>
        /// WhenAnyValue emits the current SelectedBoard and each later change. WhereNotNull drops
        /// the null set by SelectBoardCommand, so subscribers see only boards that were actually
        /// tapped.
        /// </summary>
        public IObservable<Board> SelectedBoardTicks => this.WhenAnyValue(x => x.ViewModel.SelectedBoard).WhereNotNull();

        /// <summary>
        /// Enum order must match the row definitions. Reordering either one puts the header, search
        /// entry and list in the wrong rows.
        /// </summary>
        private enum PageRow
        {
            Add,
            Search,
            Collection
        }
    }
}
