/*
 * An icon-only button built as a Grid that stacks an IconView with a TouchObservableView overlay
 * on top of it. Touch begin and touch end swap the icon's tint between the pressed and base
 * colors, and a click runs the bound command if it allows execution. Each bindable property's
 * change callback copies the new value into the inner icon or layout, so the inner views keep
 * their own copy of the state. IconPadding insets the icon, and a matching negative margin keeps
 * the touch overlay covering the whole padded area.
 */
namespace Belnono.UI.Common.Controls
{
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;
    
    public class IconButton : Grid
    {
        public IconButton()
        {
            IconView = new IconView();

            TouchObservableView = new TouchObservableView();
            TouchObservableView.TouchBegan += HandleTouchBegan;
            TouchObservableView.TouchEnd += HandleTouchEnd;
            TouchObservableView.Click += HandleClick;

            // The overlay is added last so that it sits above the icon in the grid and receives
            // the touches.
            Children.Add(IconView);
            Children.Add(TouchObservableView);
        }

        private void HandleTouchBegan(Object sender, EventArgs e)
        {
            IconView.TintColor = TintColorPressed;
        }

        private void HandleTouchEnd(Object sender, EventArgs e)
        {
            IconView.TintColor = TintColorBase;
        }

        private void HandleClick(Object sender, EventArgs e)
        {
            Execute(Command);
        }

        /// <summary>
        /// Always passes a null parameter. Nothing happens if the command is null or
        /// CanExecute(null) returns false.
        /// </summary>
        public static void Execute(ICommand command)
        {
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        private IconView IconView { get; }

        private TouchObservableView TouchObservableView { get; }

        /// <summary>
        /// Subscriptions go straight to the overlay's Click event, so external handlers fire on the
        /// same click that runs Command.
        /// </summary>
        public event EventHandler Click
        {
            add => TouchObservableView.Click += value;
            remove => TouchObservableView.Click -= value;
        }

        public String Icon
        {
            get => (String)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public Color TintColorBase
        {
            get => (Color)GetValue(TintColorBaseProperty);
            set => SetValue(TintColorBaseProperty, value);
        }

        public Color TintColorPressed
        {
            get => (Color)GetValue(TintColorPressedProperty);
            set => SetValue(TintColorPressedProperty, value);
        }

        public Double IconSize
        {
            get => (Double)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }

        public Thickness IconPadding
        {
            get => (Thickness)GetValue(IconPaddingProperty);
            set => SetValue(IconPaddingProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Detaches the three handlers that the constructor attached to the overlay.
        /// </summary>
        ~IconButton()
        {
            TouchObservableView.TouchBegan -= HandleTouchBegan;
            TouchObservableView.TouchEnd -= HandleTouchEnd;
            TouchObservableView.Click -= HandleClick;
        }

        #region BindableProperties

        /// <summary>
        /// Change callbacks do not run for default values, so IconView gets no icon until one is
        /// set.
        /// </summary>
        public static readonly BindableProperty IconProperty = BindableProperty.Create(
            nameof(Icon),
            typeof(String),
            typeof(IconButton), "",
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                IconButton iconButton = (IconButton)bindable;
                iconButton.IconView.Icon = newValue?.ToString();
            });
        
        /// <summary>
        /// The default Black is not pushed to IconView until the property changes. Setting it also
        /// retints the icon, even while it is pressed.
        /// </summary>
        public static readonly BindableProperty TintColorBaseProperty = BindableProperty.Create(
            nameof(TintColorBase),
            typeof(Color),
            typeof(IconButton), Color.Black,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                IconButton iconButton = (IconButton)bindable;
                iconButton.IconView.TintColor = (Color)newValue;
            });

        /// <summary>
        /// This property has no callback because it is read only when a touch begins.
        /// </summary>
        public static readonly BindableProperty TintColorPressedProperty = BindableProperty.Create(
            nameof(TintColorPressed),
            typeof(Color),
            typeof(IconButton), Color.Black,
            defaultBindingMode: BindingMode.OneWay
            );

        /// <summary>
        /// A new size also becomes both the height and width request, which keeps the button
        /// square. For example, 32 gives a 32 by 32 request. The default of 20 is not applied until
        /// the property is set.
        /// </summary>
        public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(
            nameof(IconSize),
            typeof(Double),
            typeof(IconButton), 20d,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                IconButton iconButton = (IconButton)bindable;
                var size = (Double)newValue;
                iconButton.IconView.IconSize = size;
                iconButton.HeightRequest = size;
                iconButton.WidthRequest = size;
            });
        
        /// <summary>
        /// For example, a padding of 8 on every side insets the icon by 8, and the overlay's margin
        /// of -8 stretches it back to the grid's outer edge. The padded border therefore still
        /// registers taps.
        /// </summary>
        public static readonly BindableProperty IconPaddingProperty = BindableProperty.Create(
            nameof(IconPadding),
            typeof(Thickness),
            typeof(IconButton),
            default(Thickness),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                IconButton iconButton = (IconButton)bindable;
                var padding = (Thickness)newValue;
                iconButton.Padding = padding;
                iconButton.TouchObservableView.Margin =
                    new Thickness(-padding.Left, -padding.Top, -padding.Right, -padding.Bottom);
            });
        
        /// <summary>
        /// With the default null, clicks still raise Click, but Execute skips the command.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command),
            typeof(ICommand),
            typeof(IconButton),
            null,
            defaultBindingMode: BindingMode.OneWay);

        #endregion
    }
}
