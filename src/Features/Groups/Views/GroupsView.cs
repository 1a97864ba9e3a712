/*
 * Builds the groups screen in code: a top row with two icon buttons and, below it, a vertical list
 * of the board's groups. The list takes its items, its selected item and its selection-changed
 * command from GroupsViewModel by property name. Each item shows the group title above a thin
 * black separator. SelectedGroupTicks turns the view model's selection into a stream of picked
 * groups for whoever hosts the view.
 */
using System;
using System.Reactive.Linq;
using Belnono.UI.Common;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Controls;
using Belnono.UI.Common.Models.Sessions;
using Belnono.UI.Features.Groups.ViewModels;
using ReactiveUI;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using static Xamarin.CommunityToolkit.Markup.GridRowsColumns;
using static Belnono.UI.Resources.Icons.IconRef;

namespace Belnono.UI.Features.Groups.Views
{
    public sealed class GroupsView : ContentViewBase<GroupsViewModel>
    {
        /// <summary>
        /// Row indices of the page grid: Add is row 0 for the buttons and Collection is row 1 for
        /// the list.
        /// </summary>
        private enum PageRow
        {
            Add,
            Collection
        }

        public GroupsView(string boardId) => 
            Build(boardId);

        private void Build(string boardId)
        {
            CollectQueryParameter(boardId);
            InitializeViewModel();
            
            // Row 0 sizes to the buttons and row 1 takes the rest of the height. Column 0 is
            // star-sized and empty in the top row, so it pushes the two 40-wide button columns to
            // the right edge. The list spans all three columns.
            Content = new Grid
            {
                RowDefinitions = Rows.Define<PageRow>((PageRow.Add, Auto), (PageRow.Collection, Star)),
                ColumnDefinitions = Columns.Define(Star, 40, 40),
                ColumnSpacing = 0,
                RowSpacing = 0,
                Children =
                {
                    new IconButton {
                        Icon = Add,
                        IconSize = 28,
                        IconPadding = 8,
                        TintColorBase = Color.Black,
                        TintColorPressed = Color.DarkGray,
                        BackgroundColor = Color.White
                    }.Row(PageRow.Add).Column(1).Margins(right: 4),
                    new IconButton {
                        Icon = FilterList,
                        IconSize = 28,
                        IconPadding = 8,
                        TintColorBase = Color.Black,
                        TintColorPressed = Color.DarkGray,
                        BackgroundColor = Color.White
                    }.Row(PageRow.Add).Column(2).Margins(right: 4),
                    new CollectionView
                    {
                        ItemTemplate = CreateCollectionViewItemTemplate(),
                        ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
                        {
                            ItemSpacing = 12,
                        },
                        SelectionMode = SelectionMode.Single,
                    }.Row(PageRow.Collection).ColumnSpan(3).Margins(top: 16)
                        .Bind(ItemsView.ItemsSourceProperty, nameof(ViewModel.Groups))
                        .Bind(SelectableItemsView.SelectedItemProperty, nameof(ViewModel.SelectedGroup))
                        .Bind(SelectableItemsView.SelectionChangedCommandProperty, nameof(ViewModel.SelectGroupCommand))
                }
            };
        }

        /// <summary>
        /// Each item is a grid with an auto-height label row and a 2-unit row whose black BoxView
        /// draws the separator line. Both sit in column 0, and the 42-wide column 1 holds nothing.
        /// </summary>
        private static DataTemplate CreateCollectionViewItemTemplate() => new DataTemplate(() =>
            new Grid
            {
                RowDefinitions = Rows.Define(Auto, 2),
                ColumnDefinitions = Columns.Define(Star, 42),
                RowSpacing = 0,
                ColumnSpacing = 0,
                Children =
                {
                    new Label { TextColor = Color.Black }.Column(0).Margin(8)
                        .Bind(Label.TextProperty, nameof(Group.Title)),
                    new BoxView { BackgroundColor = Color.Black }.Row(1).Column(0)
                }
            });

        /// <summary>
        /// WhenAnyValue reports the current value on subscription and then each change. Null is
        /// filtered out, which drops the initial unselected state and the reset made by
        /// SelectGroupCommand, so subscribers see only actual picks.
        /// </summary>
        public IObservable<Group> SelectedGroupTicks =>
            this.WhenAnyValue(x => x.ViewModel.SelectedGroup)
                .WhereNotNull();
    }
}
