/*
 * Builds a collapsible dropdown as a grid. Row 0 shows a title, the selected text and an arrow
 * button, row 1 lists string items, and an optional row 2 holds a text entry for adding items.
 * Tapping the labels or the button animates the grid between collapsed height (one row) and
 * expanded height (list plus header plus entry), and rotates the arrow to match. Picking an item
 * or submitting entry text sets SelectedItem and collapses. SelectedItem and SelectedIndex update
 * each other through their propertyChanging callbacks, and a new ItemsSource resizes the list and
 * selects its first item.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DynamicData;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

using static Xamarin.CommunityToolkit.Markup.GridRowsColumns;
using static Belnono.UI.Resources.ColorsDictionary;
using static Belnono.UI.Resources.StylesDictionary;
using static Belnono.UI.Resources.Icons.IconRef;

namespace Belnono.UI.Common.Controls
{
    public sealed class DropdownView : Grid
    {
        /// <summary>
        /// Height of the header row and of every list row; the collapsed grid is exactly this tall,
        /// and the list height is item count times this value.
        /// </summary>
        private static double ItemHeight => 56;

        /// <summary>
        /// Caps the list height computed when ItemsSource changes; for example 10 items give 560,
        /// but with MaxHeight 300 the list gets 300.
        /// </summary>
        public double MaxHeight { get; set; } = double.MaxValue;

        private CollectionView _collectionView;
        private Label _labelTitle;
        private Label _labelSelectedItem;
        private IconButton _iconToggle;
        private Entry _entry;

        /// <summary>
        /// List height cached by the ItemsSource callback so Open can size the expanded grid
        /// without measuring.
        /// </summary>
        private double _collectionViewHeight;


        public DropdownView()
        {
            Build();
        }

        private void Build()
        {
            HeightRequest = ItemHeight;
            RowSpacing = 0;
            ColumnSpacing = 0;
            ColumnDefinitions = Columns.Define(Auto, Star, Auto);
            RowDefinitions = Rows.Define(ItemHeight, Auto);
            // Clipping hides the list and entry rows while HeightTo shrinks the grid back to
            // ItemHeight.
            IsClippedToBounds = true;
            Padding = new Thickness(2, 2, 2, 1);


            // Later children draw over earlier ones: the first frame backs both rows, the second
            // covers the header row, and the labels and button take Android elevation 1 so the
            // elevated header frame does not hide them.
            Children.AddRange(new View[]
            {
                new Frame
                {
                    BackgroundColor = BackgroundLight,
                    CornerRadius = 2
                }
                    .RowSpan(2)
                    .ColumnSpan(3)
                    .Margin(1),
                new Frame
                {
                    BackgroundColor = BackgroundLight,
                    CornerRadius = 2
                }
                    .Row(0)
                    .ColumnSpan(3)
                    .Height(ItemHeight)
                    .Top()
                    .AndroidElevation(1),
                new CollectionView
                {
                    ItemTemplate = CreateCollectionViewItemTemplate(),
                    VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                    SelectionMode = SelectionMode.Single
                }
                    .Row(1)
                    .ColumnSpan(3)
                    .Invoke(x => x.SelectionChanged += OnItemSelected)
                    .Assign(out _collectionView),
                new Label
                {
                    Style = LabelTextRegular
                }
                    .Column(0)
                    .CenterVertical()
                    .Margins(16, 0, 0, 0)
                    .BindTapGesture(x => OnClickToggle(x, EventArgs.Empty))
                    .Assign(out _labelTitle)
                    .AndroidElevation(1),
                new Label
                {
                    Style = LabelTextLight
                }
                    .Column(1)
                    .CenterVertical()
                    .Margins(4, 0, 0, 0)
                    .BindTapGesture(x => OnClickToggle(x, EventArgs.Empty))
                    .Assign(out _labelSelectedItem)
                    .AndroidElevation(1),
                new IconButton
                {
                    Style = IconButtonAccent,
                    Icon = ArrowDown,
                    IconSize = 24,
                    IconPadding = 8
                }
                    .Column(2)
                    .CenterVertical()
                    .Margins(0, 0, 8, 0)
                    .Invoke(x => x.Click += OnClickToggle)
                    .Assign(out _iconToggle)
                    .AndroidElevation(1)
            });
        }

        /// <summary>
        /// Clearing the list's own selection after copying it lets the same item be picked again;
        /// the null check skips the SelectionChanged raised by that clearing.
        /// </summary>
        void OnItemSelected(object sender, Xamarin.Forms.SelectionChangedEventArgs e)
        {
            if (_collectionView.SelectedItem != null)
            {
                SelectItem(_collectionView.SelectedItem as string);
                _collectionView.SelectedItem = null;
            }
        }

        void SelectItem(string item)
        {
            SelectedItem = item;
            Close();
        }

        void OnClickToggle(object sender, EventArgs e)
        {
            // Open rotates the arrow to 180 and Close back to 0, so any positive rotation is
            // treated as open and the tap collapses.
            if (_iconToggle.Rotation > 0)
            {
                Close();
                return;
            }
            Open();
        }

        void Close()
        {
            _iconToggle.RotateTo(0);
            this.HeightTo(ItemHeight);     
        }

        void Open()
        {
            // Expanded height is list plus header plus entry; for example three items give 168 +
            // 56 = 224, plus the entry's height when one exists.
            var height = _collectionViewHeight + ItemHeight + (_entry?.Height ?? 0);

            _iconToggle.RotateTo(180);
            this.HeightTo(height);
        }

        /// <summary>
        /// Wired to both Completed and Unfocused; empty text does nothing, and clearing the text
        /// after adding means a later call finds it empty and adds nothing.
        /// </summary>
        void OnEntryCompleted(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_entry?.Text))
            {
                var itemsSource = (IEnumerable<string>)_collectionView.ItemsSource;

                // Assigning ItemsSource runs its callback, which resizes the list and selects the
                // first item; SelectItem then replaces that choice with the new text.
                ItemsSource = (itemsSource ?? Enumerable.Empty<string>()).Append(_entry.Text);
                SelectItem(_entry.Text);

                _entry.Text = null;
            }
        }

        DataTemplate CreateCollectionViewItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(16, 0, 16, 0),
                    Spacing = 0
                };

                itemLayout.Children.Add(new Label
                {
                    Style = LabelTextLight,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = ItemTextAlignment
                }
                    .Height(ItemHeight)
                    .Bind(".")
                );

                itemLayout.Children.Add(new BoxView
                {
                    BackgroundColor = DividerLight
                }
                    .Height(1)
                    .FillHorizontal()
                );

                return itemLayout;
            });
        }


        public string Title
        {
            // Write-only; a colon is appended after the title.
            set => _labelTitle.Text = value + ":";
        } 

        public string Placeholder
        {
            set
            {
                // The entry row is created lazily, on the first Placeholder assignment.
                if (_entry == null)
                {
                    AddEntry();
                }

                _entry.Placeholder = value;
            }
        }

        void AddEntry()
        {
            // Redefines the rows so a third row, fixed at 64, holds the entry.
            RowDefinitions = Rows.Define(Auto, Auto, 64);

            _entry = new Entry
            {
                BackgroundColor = Color.Black,
                PlaceholderColor = Color.White,
                TextColor = Color.White,
            }
                .Row(2)
                .ColumnSpan(3)
                .Invoke(x => x.Unfocused += OnEntryCompleted)
                .Invoke(x => x.Completed += OnEntryCompleted);

            Children.Add(_entry);
        }


        /// <summary>
        /// Read inside the item template factory, so it applies to item views created after it is
        /// set.
        /// </summary>
        public TextAlignment ItemTextAlignment { get; set; }

        public IEnumerable<string> ItemsSource
        {
            get => (IEnumerable<string>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                nameof(ItemsSource),
                typeof(IEnumerable<string>),
                typeof(DropdownView),
                null,
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var dropdown = (DropdownView)bindable;

                    // A null ItemsSource leaves the list, its height and the selection as they
                    // were.
                    if (newValue is IEnumerable<string> values)
                    {
                        // Materialized once so the count, the displayed list and the first item
                        // all come from the same snapshot.
                        var list = values.ToList();
                        var height = Math.Min(list.Count() * ItemHeight, dropdown.MaxHeight);

                        dropdown._collectionView.ItemsSource = list;
                        dropdown._collectionViewHeight = height;

                        dropdown._collectionView.HeightRequest = height;

                        // Selecting the first item, or null for an empty list, also updates the
                        // label and SelectedIndex through the SelectedItem callback.
                        dropdown.SelectedItem = list.FirstOrDefault();
                    }
                }
            );

        public string SelectedItem
        {
            get => (string)GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(
                nameof(SelectedItem),
                typeof(string),
                typeof(DropdownView),
                null,
                BindingMode.TwoWay,
                propertyChanging: (bindable, oldValue, newValue) =>
                {
                    var dropdown = (DropdownView)bindable;

                    // Runs before the new value is stored; a null ItemsSource yields index 0, and
                    // an item not in the list yields -1, which leaves SelectedIndex unchanged.
                    var selectedIndex = dropdown.ItemsSource?.IndexOf<object>(newValue) ?? 0;

                    // The label shows the new text even when it is not found in the list.
                    dropdown._labelSelectedItem.Text = (string)newValue;

                    // Comparing against the current index stops the two callbacks from setting
                    // each other in a loop.
                    if (selectedIndex > -1 && dropdown.SelectedIndex != selectedIndex)
                    {
                        dropdown.SelectedIndex = selectedIndex;
                    }
                }
            );

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(
                nameof(SelectedIndex),
                typeof(int),
                typeof(DropdownView),
                null,
                BindingMode.TwoWay,
                propertyChanging: (bindable, oldValue, newValue) =>
                {
                    var dropdown = (DropdownView)bindable;

                    // Maps the index to its item; with no ItemsSource the item is null.
                    var item = dropdown.ItemsSource?.ElementAt((int)newValue);

                    // Setting SelectedItem only when it differs ends the back-and-forth with the
                    // SelectedItem callback.
                    if (dropdown.SelectedItem != item)
                    {
                        dropdown.SelectedItem = item;
                    }
                }
            );
    }
}
