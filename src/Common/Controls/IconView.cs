/*
 * SVG image control that maps an icon name to a file under Icons and tints it with a single solid
 * color. It also sizes itself as a square. Its bindable properties push changes into the
 * underlying image: Icon replaces Source, and IconSize sets both the width and height requests.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace Belnono.UI.Common.Controls
{
    public class IconView : SvgCachedImage
    {
        public IconView()
        {
        }

        /// <summary>
        /// For example, Icon "home" loads Icons/home.svg.
        /// </summary>
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(string), "", defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            (bindable as IconView).Source = $"Icons/{newValue}.svg";
        });

        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// The change callback routes binding updates through the CLR setter, so they reach
        /// ApplyColor too.
        /// </summary>
        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(Color), Color.Black, defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            (bindable as IconView).TintColor = (Color)newValue;
        });

        public Color TintColor
        {
            get { return (Color)GetValue(TintColorProperty); }
            set
            {
                SetValue(TintColorProperty, value);
                ApplyColor(value);
            }
        }

        /// <summary>
        /// Any earlier tint is removed first so tints do not stack. Components in the range 0 to 1
        /// are truncated to 0 to 255, so R=0.5 becomes 127. ReloadImage then redraws with the new
        /// transformation.
        /// </summary>
        private void ApplyColor(Color color)
        {
            Transformations.TryRemoveFirst(x => x is TintTransformation);
            Transformations.Add(new TintTransformation((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255), (int)(color.A * 255))
            {
                EnableSolidColor = true
            });
            ReloadImage();
        }

        public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(double), typeof(double), 20.0, defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var iconView = bindable as IconView;
            iconView.WidthRequest = (double)newValue;
            iconView.HeightRequest = (double)newValue;
        });

        public double IconSize
        {
            get
            {
                return (double)GetValue(IconSizeProperty);
            }
            set
            {
                SetValue(IconSizeProperty, value);
            }
        }
    }
}
